/*
 * Builds the screen routes of slot pay lines from a scene graph and a JSON description, or loads
 * routes saved earlier. Init measures the reel cell grid from scene objects and finds each line's
 * two end markers. It turns the JSON per-column cell rows into bend points (refractions) at every
 * slope change, then snaps those bends onto grids of parallel lines so each line avoids grid
 * segments that earlier lines have claimed in GridLinesHolder. The occupancy map is static and
 * shared by all lines within one Init. BuildLine, GetLinesCount and GetExportableLines read
 * allLineDefs, so Init or InitPrecalculated must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using ZALVETIA.Machines.Shared;
using XLog;
using Evtero.Renderers;
using Evtero;
using Evtero.Scene.V2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.VideoSlot.LinesEngine {
	public static class LinesMngr {
		private static readonly Logger Log = LogManager.Default.GetLogger(typeof(LinesMngr).Name);
		/// <summary>
		/// Gates the verbose logging of cells, lines and search steps; the summary at the end of
		/// Init is logged either way.
		/// </summary>
		private static bool DEBUG = false;

		/// <summary>
		/// Default scene id patterns where {0} is the 1-based line number; the JSON keys
		/// buttonNamePattern, lineBeginPattern and lineEndPattern replace them.
		/// </summary>
		private const string KEY_LINE_BUTTON = "linebtn{0}.button";
		private const string KEY_LINE_BEGIN = "linebegin{0}.placeholder";
		private const string KEY_LINE_END = "lineend{0}.placeholder";

		/// <summary>
		/// Orders lines by how many refractions they have, fewest first, and treats equal counts as
		/// equal.
		/// </summary>
		private class RefractComparer : IComparer<LineDefinition> {
			public int Compare( LineDefinition one, LineDefinition another ) {
				if ( one.refractions.Count < another.refractions.Count ) {
					return -1;
				} else if ( one.refractions.Count > another.refractions.Count ) {
					return 1;
				}
				return 0;
			}
		}

		/// <summary>
		/// Filled in JSON order by Init or InitPrecalculated and set to null by Deinit, so the
		/// public readers throw NullReferenceException until one of the init methods has run.
		/// </summary>
		private static LineDefinition[] allLineDefs;
		private static readonly RefractComparer ComparerRefractions = new RefractComparer();

		public static int GetLinesCount() {
			return allLineDefs.Length;
		}
		/// <summary>
		/// number is the zero-based index into allLineDefs, not the JSON "number" field; only the
		/// refraction coordinates are copied into the route.
		/// </summary>
		public static Line BuildLine(int number, SpriteRenderer sprite, float lineWidth) {
			var def = allLineDefs[number];
			var route = new List<Vector2D>(def.refractions.Count);
			foreach(var refr in def.refractions) {
				route.Add(new Vector2D(refr.x, refr.y));
			}
			return new Line(sprite, route, def.color, lineWidth);
		}
		/// <summary>
		/// Reads the shape that GetExportableLines writes: number, color and x/y refractions. It
		/// skips the scene and all routing, and keeps the points exactly as stored.
		/// </summary>
		public static void InitPrecalculated(JObject json) {
			var lines = (JArray)json["lines"];
			var count = lines.Count;
			allLineDefs = new LineDefinition[count];
			for(int i = 0; i < count; i++) {
				var lineJson = lines[i];
				var refrs = (JArray)lineJson["refractions"];
				var refractions = new List<ScreenPoint>(refrs.Count);
				foreach(JObject refr in refrs) {
					refractions.Add(new ScreenPoint(
						(int)refr["x"], (int)refr["y"]));
				}
				allLineDefs[i] = new LineDefinition(
					(int)lineJson["number"], Utils.color((string)lineJson["color"]), refractions);
			}
		}
		public static string GetExportableLines() {
			// The capacity is only an estimate of about 180 characters per line and 30 per point;
			// StringBuilder grows past it if needed.
			var ret = new StringBuilder(allLineDefs.Length * 180);
			ret.Append("{\"lines\": [");
			foreach(var line in allLineDefs) {
				var refracts = new StringBuilder(line.refractions.Count * 30);
				foreach(var refr in line.refractions) {
					refracts.Append($" {{\"x\":{refr.x}, \"y\":{refr.y}}},");
				}
				// Drops the comma after the last point, so the array stays valid JSON.
				refracts.Remove(refracts.Length - 1, 1);
				refracts.Append(" ");
				// Writes the color as lowercase hexadecimal of its Argb value.
				ret.Append($"\n\t{{\"number\": {line.number}, \"color\": \"{line.color.Argb:x}\", \"refractions\": [{refracts}]}},");
			}
			// Drops the comma after the last line entry before closing the array.
			ret.Remove(ret.Length - 1, 1);
			ret.Append("\n\t]\n}");
			return ret.ToString();
		}
		/// <summary>
		/// Steps run in this order: count the grid, locate the end markers, build definitions,
		/// derive cell-based refractions, sort, then snap to the grid. Snapping depends on the
		/// sorted order because earlier lines claim grid segments.
		/// </summary>
		public static void Init(SceneObject scene, string slotNamePattern, int lineWidth, float lineDistanceFactor, JObject json) {
			// Clears the occupancy left by a previous Init, so old routes no longer block the new
			// ones.
			Deinit();

			// grid calculation
			SceneObject firstCell;
			// Counts columns by probing row 1 until an id is missing. With 5 columns, ids 1..5 are
			// found and 6 fails, leaving the counter at 7, and subtracting 2 gives 5. The pattern
			// takes the row as {0} and the column as {1}.
			int cellsHoriz = 1;
			do {
				firstCell = scene.FindById<SceneObject>(string.Format(slotNamePattern, 1, cellsHoriz++));
			} while(firstCell != null);
			cellsHoriz -= 2;
			// Counts rows the same way by probing column 1.
			int cellsVert = 1;
			do {
				firstCell = scene.FindById<SceneObject>(string.Format(slotNamePattern, cellsVert++, 1));
			} while(firstCell != null);
			cellsVert -= 2;
			if(DEBUG) {
				Log.Debug($"init: lineWidth={lineWidth}, lineDistanceFactor={lineDistanceFactor}, cellsHoriz={cellsHoriz}, cellsVert={cellsVert}");
			}

			// Cells are indexed [column, row]. Each cell stores its center, which is the object
			// position plus half its size, along with its half sizes.
			var cells = new Cell[cellsHoriz, cellsVert];
			for(int cellX = 0; cellX < cellsHoriz; cellX++) {
				int id = cellX + 1;
				for(int cellY = 0; cellY < cellsVert; cellY++) {
					firstCell = scene.FindById<SceneObject>(string.Format(slotNamePattern, cellY + 1, id));
					var pos = firstCell.TransformModel.Position;
					var size = firstCell.Size;
					var radiusX = size.Width / 2;
					var radiusY = size.Height / 2;
					cells[cellX, cellY] = new Cell((int)pos.X + radiusX, (int)pos.Y + radiusY, radiusX, radiusY);
				}
			}

			if(DEBUG) {
				Log.Debug("cells=" + Utils.ToString(cells.Cast<Cell>()));
			}

			// lines processing
			var jsonLines = (JArray)json["lines"];
			// These three lists are parallel and indexed by the order in which lines were found.
			// lefts holds the endpoint with the smaller X and rights the other one.
			var lefts = new List<ScreenPoint>(30);
			var rights = new List<ScreenPoint>(30);
			var leftRight = new List<bool>(30);

			int lineNumber = 0;
			var btnNamePattern = json["buttonNamePattern"] != null ? json.Value<string>("buttonNamePattern") : KEY_LINE_BUTTON;
			var lineBeginPattern = json["lineBeginPattern"] != null ? json.Value<string>("lineBeginPattern") : KEY_LINE_BEGIN;
			var lineEndPattern = json["lineEndPattern"] != null ? json.Value<string>("lineEndPattern") : KEY_LINE_END;
			// A JSON lineWidth overrides the argument and therefore also changes gridPitch further
			// down.
			if(json["lineWidth"] != null) {
				lineWidth = json.Value<int>("lineWidth");
			}
			// Probes line numbers from 1 upward and stops at the first number where either end
			// object is missing.
			while(true) {
				lineNumber++;
				var lineStart = scene.FindById<SceneObject>(string.Format(lineBeginPattern, lineNumber)); // for first button in LEFT item
				var lineEnd = scene.FindById<SceneObject>(string.Format(lineEndPattern, lineNumber)); // for last button in RIGHT item
				// Without a dedicated begin placeholder, the line's own button serves as its
				// start.
				if(lineStart == null) {
					lineStart = scene.FindById<SceneObject>(string.Format(btnNamePattern, lineNumber));
				}
				// Without an end placeholder, the end is the button numbered by the JSON "endsAt".
				// This fallback only applies while a JSON entry exists for this line, and quote
				// characters are stripped from the formatted id.
				if(lineEnd == null && lineNumber <= jsonLines.Count) {
					var emtkey = string.Format(btnNamePattern, jsonLines[lineNumber - 1]["endsAt"]).Replace("\"", "");
					lineEnd = scene.FindById<SceneObject>(emtkey);
				}
				if(lineStart == null || lineEnd == null) {
					break;
				}
				var startPos = lineStart.TransformModel.Position;
				var endPos = lineEnd.TransformModel.Position;
				// True when the start lies to the right of the end. In that case the two points
				// are swapped into rights and lefts, and the flag is recorded.
				var startsLeft = startPos.X > endPos.X;
				var size = lineStart.Size;
				var radiusX = size.Width / 2;
				var radiusY = size.Height / 2;
				// Rounds half to even before the integer cast, so the center is not shifted by
				// truncating fractional positions.
				startPos.X = (float)Math.Round(startPos.X, MidpointRounding.ToEven);
				startPos.Y = (float)Math.Round(startPos.Y, MidpointRounding.ToEven);
				var pointStart = new ScreenPoint((int)(startPos.X + radiusX), (int)(startPos.Y + radiusY), radiusX, radiusY);
				if(startsLeft) {
					rights.Add(pointStart);
				} else {
					lefts.Add(pointStart);
				}
				size = lineEnd.Size;
				radiusX = size.Width / 2;
				radiusY = size.Height / 2;
				endPos.X = (float)Math.Round(endPos.X, MidpointRounding.ToEven);
				endPos.Y = (float)Math.Round(endPos.Y, MidpointRounding.ToEven);
				var pointEnd = new ScreenPoint((int)(endPos.X + radiusX), (int)(endPos.Y + radiusY), radiusX, radiusY);
				if(startsLeft) {
					lefts.Add(pointEnd);
				} else {
					rights.Add(pointEnd);
				}
				leftRight.Add(startsLeft);
			}
			// Only lines present both in the JSON and in the scene are built, so surplus entries
			// on either side are ignored.
			var cntLines = Math.Min(jsonLines.Count, lefts.Count);
			allLineDefs = new LineDefinition[cntLines];
			for(int i = 0; i < cntLines; i++) {
				var lineJson = jsonLines[i];
				// Limits how many times findGridPoints widens the intermediate bends when no route
				// fits; 2 is used when the JSON gives no value.
				var extTries = 2; // default
				if(lineJson["extensionTries"] != null) {
					extTries = (int)lineJson["extensionTries"];
				}
				allLineDefs[i] = new LineDefinition(
					(int)lineJson["number"], Utils.color((string)lineJson["color"]), (JArray)lineJson["cells"],
					lefts[i], rights[i], leftRight[i],
					extTries);
				if(lineJson["leftStartsHorizontally"] != null && (bool)lineJson["leftStartsHorizontally"]) {
					allLineDefs[i].leftStartsHorizontally = true;
				}
				if(lineJson["rightStartsHorizontally"] != null && (bool)lineJson["rightStartsHorizontally"]) {
					allLineDefs[i].rightStartsHorizontally = true;
				}
			}
			// filling lines' refractions defined by fixed cells
			foreach(var lineDef in allLineDefs) {
				// Needs the cell grid. It fills each line's end rows and its cell-based
				// refractions, with a tangent on each point.
				populateLine(lineDef, cells);
			}
			
			// sorting lines (priority definesd through routes' lengths generated by  populateLine )
			var lineDefList = new List<LineDefinition>(allLineDefs);
			// Sorts a copy, so allLineDefs keeps JSON order for BuildLine indices. The list shares
			// the same definition objects, so routing results still land in allLineDefs. Fewer
			// bends means routed first.
			lineDefList.Sort(ComparerRefractions);
			if(DEBUG) {
				for(int i = 0; i < lineDefList.Count; i++) {
					Log.Debug($"\n line[{i}] = {lineDefList[i]}");
				}
			}

			// populating lines' refractions with dynamic grid points
			int gridPitch = (int) (lineWidth * lineDistanceFactor / 2f);
			var failedToRoute = new List<int>();
			foreach(var line in lineDefList) {
				// Each call claims segments in occupiedLines, so later lines see the earlier ones
				// as taken.
				if(!populateRefractions(line, gridPitch)) {
					failedToRoute.Add(line.number);
				}
				// populateLine reversed these lines for routing; reversing again restores
				// left-to-right order.
				if(line.isReverse) {
					line.refractions.Reverse();
				}
			}
			Log.Debug($"\ninit DONE. total lines: {lineDefList.Count}{(failedToRoute.Count > 0 ? $", failed to route normally ({failedToRoute.Count}): {Utils.ToString(failedToRoute)}\n" : "\n")}");
		}

		/// <summary>
		/// Clears routing caches and drops the definitions; Init calls it before rebuilding.
		/// </summary>
		public static void Deinit() {
			cachedSecantValues?.Clear();
			occupiedLines?.Clear();
			allLineDefs = null;
		}

		#region AS3-like line\point generator
		/// <summary>
		/// Converts the per-column row list into bend points: one at the left end, one wherever the
		/// row delta between neighbouring columns changes, and one at the right end. Each point's
		/// tangentOut is the row delta of the segment leaving it.
		/// </summary>
		private static void populateLine(LineDefinition line, Cell[,] cells) {
			// Endpoint rows are measured against the first and last column and may fall outside
			// 0..rows-1.
			int startCellY = findFittingCellY(0, line.left, cells);
			int endCellY = findFittingCellY(cells.GetLength(0) - 1, line.right, cells);
			// rawCells index k maps to grid column k-1. Slots 0 and last hold the rows the left
			// and right markers align to.
			line.rawCells[0] = startCellY;
			line.rawCells[line.rawCells.Length - 1] = endCellY;

			line.refractions = new List<ScreenPoint>();
			// Starting with the first delta means the check at i=1 never fires, so the loop never
			// reads column -1.
			int _previousCellY = line.rawCells[1] - line.rawCells[0];
			// Adds a flat run from the left marker to column 0 at the marker's height, then bends
			// toward the first cell.
			if(line.leftStartsHorizontally && _previousCellY != 0) {
				line.refractions.Add(new ScreenPoint(line.left.x, line.left.y, line.left.radiusX, line.left.radiusY, 0));
				var nextCell = getCell(0, startCellY, cells);
				line.refractions.Add(new ScreenPoint(nextCell.x, line.left.y, nextCell.radiusX, nextCell.radiusY, _previousCellY));
			} else {
				line.refractions.Add(new ScreenPoint(line.left.x, line.left.y, line.left.radiusX, line.left.radiusY,
					_previousCellY));
			}
			// Example with rawCells [1,1,0,0,1,1,1]: the deltas are 0,-1,0,+1,0,0. This yields
			// bends at cells[0,1] with -1, at [1,0] with 0 and at [2,0] with +1, plus one at [3,1]
			// with 0.
			for(int i = 1; i < line.rawCells.Length; i++) {
				int diffY = line.rawCells[i] - line.rawCells[i - 1];
				if(diffY != _previousCellY) {
					var cell = cells[i - 2, line.rawCells[i - 1]];
					var refraction = new ScreenPoint(cell.x, cell.y, cell.radiusX, cell.radiusY, diffY);
					line.refractions.Add(refraction);
					_previousCellY = diffY;
				}
			}
			// Mirrors the left case: a flat final run at the right marker's height, with both
			// points carrying tangent 0.
			if(line.rightStartsHorizontally && _previousCellY != 0) {
				var nextCell = getCell(cells.GetLength(0) - 1, endCellY, cells);
				line.refractions.Add(new ScreenPoint(nextCell.x, line.right.y, nextCell.radiusX, nextCell.radiusY, 0));
				line.refractions.Add(new ScreenPoint(line.right.x, line.right.y, line.right.radiusX, line.right.radiusY, 0));
			} else {
				line.refractions.Add(new ScreenPoint(line.right.x, line.right.y, line.right.radiusX, line.right.radiusY, _previousCellY));
			}

			// reversing this line if needed
			if(line.isReverse) {
				// shifting and reversing tan value
				for(int i = line.refractions.Count - 1; i > 0; i--) {
					// Shifts each tangent one slot forward so every point holds its incoming
					// slope; after the reversal, that becomes the outgoing slope. For example,
					// [a,b,c] becomes [a,a,b], which reverses to [b,a,a].
					line.refractions[i].tangentOut = line.refractions[i - 1].tangentOut;
				}
				line.refractions[0].tangentOut = line.refractions[1].tangentOut;
				line.refractions.Reverse();
			}
		}
		/// <summary>
		/// Returns a real cell, or for rows beyond the grid, a copy of the edge cell moved by
		/// radiusY per missing row. For example, a top cell with y=100 and radiusY=50 at row -2
		/// gives y=0.
		/// </summary>
		private static Cell getCell(int cellX, int cellY, Cell[,] cells) {
			if(cellY < 0) {
				var exisitngCell = cells[cellX, 0];
				return new Cell(exisitngCell.x, exisitngCell.y - exisitngCell.radiusY * -cellY, exisitngCell.radiusX, exisitngCell.radiusY);
			}
			var cellsCountY = cells.GetLength(1);
			if(cellY >= cellsCountY) {
				var exisitngCell = cells[cellX, cellsCountY - 1];
				return new Cell(exisitngCell.x, exisitngCell.y + exisitngCell.radiusY * (cellY - cellsCountY), exisitngCell.radiusX, exisitngCell.radiusY);
			}
			return cells[cellX, cellY];
		}
		/// <summary>
		/// Maps a y coordinate to a row of one column, returning a negative row above the grid and
		/// a row of at least the row count below it.
		/// </summary>
		private static int findFittingCellY(int cellX, ScreenPoint point, Cell[,] cells) {
			var cell = cells[cellX, 0];
			if(point.y < cell.getTopBoundary()) {
				// Integer division truncates toward zero. For example, top=100, radiusY=50 and
				// y=40 give -60/50-1 = -2.
				return (point.y - cell.getTopBoundary()) / cell.radiusY - 1;
			}
			var cellsCountY = cells.GetLength(1);
			for(int cellY = 0; cellY < cellsCountY; cellY++) {
				var prevCell = cell;
				cell = cells[cellX, cellY];
				if(cell.isWithinY(point)) {
					return cellY;
				}
				var prevBorder = prevCell.getBottomBoundary();
				var nextBorder = cell.getTopBoundary();
				// A point in the gap between two cells takes the nearer one; a tie goes to the
				// upper cell.
				if(point.y > prevBorder && point.y < nextBorder) {
					var diffUp = point.y - prevBorder;
					var diffBottom = nextBorder - point.y;
					return (diffUp <= diffBottom) ? cellY - 1 : cellY;
				}
			}
			// y > cells.cellHeight * cellsCountY
			return cellsCountY + (point.y - cell.getBottomBoundary()) / cell.radiusY;
		}
		#endregion

		#region AS3-refractions-to-points converter
		private static readonly Dictionary<int, float> cachedSecantValues = new Dictionary<int, float>(4);
		/// <summary>
		/// Keyed by tangent; each holder records grid segments already used by routed lines with
		/// that slope.
		/// </summary>
		private static readonly Dictionary<int, GridLinesHolder> occupiedLines = new Dictionary<int, GridLinesHolder>(4);

		/// <summary>
		/// Snaps one line's bends to the grid, writes the snapped screen coordinates back into
		/// lineDef.refractions, and claims its segments. Returns false when no fully free route was
		/// found, but the best partial route is still applied and claimed.
		/// </summary>
		private static bool populateRefractions(LineDefinition lineDef, int gridPitch) {
			var actualRoute = lineDef.refractions;
			var longestRoute = new List<GridPoint>(actualRoute.Count);
			if(DEBUG) {
				Log.Debug($"\n\nprocessing line = {lineDef}");
			}
			int[] stepsPerformed;
			int extensionTries;
			var result = findGridPoints(actualRoute, longestRoute, lineDef, gridPitch, out stepsPerformed, out extensionTries);
			if(DEBUG) {
				Log.Debug($"completed.\n longestRoute=\n potentialRoute={Utils.ToString(longestRoute)}\n steps performed: {Utils.ToString(stepsPerformed)}, extensionTries={extensionTries}");
			}
			// convertToPoint overwrites the ScreenPoint objects in lineDef.refractions, which
			// BuildLine later reads.
			for(int i = 0; i < longestRoute.Count; i++) {
				var gridPoint = longestRoute[i];
				// A complementary point is the same position expressed in the grid of the next
				// slope. When present, the bend is the intersection of the two grid lines.
				var gridPointComplementary = gridPoint.getComplementary(actualRoute[i].tangentOut);
				// reconvert longest grid to screen route in first place
				if(gridPointComplementary != null) {
					convertToPoint(gridPoint, gridPointComplementary, actualRoute[i], gridPitch);
				} else {
					convertToPoint(gridPoint, actualRoute[i], gridPitch);
				}
			}
			// Bends the search never reached are snapped to the nearest fine-grid point using the
			// slope of the segment arriving at them.
			for(int i = longestRoute.Count; i < actualRoute.Count; i++) {
				longestRoute.Add(findNearestGridPoint(actualRoute[i], actualRoute[i > 0 ? i - 1 : i].tangentOut, gridPitch, 1));
				if(DEBUG) {
					Log.Debug($" added actual ScreenPoint={actualRoute[i]} to route due to route's incompleteness");
				}
			}
			// filling out lines' occupie map
			for(int i = 1; i < longestRoute.Count; i++) {
				// Each segment is stored under its own slope, from the previous point re-expressed
				// in that slope's grid to this point.
				int tangent = longestRoute[i].tangent;
				var holder = GetHolder(tangent);
				var gridPoint = longestRoute[i];
				var gridPointPrev = longestRoute[i - 1];
				var gridPointPrevCompl = gridPointPrev.getComplementary(tangent);
				// Reverse lines store endpoints swapped, matching the order isFree uses for them
				// during the search.
				if(lineDef.isReverse) {
					holder.add(gridPoint, 
						gridPointPrevCompl ?? convertToGridPoint(gridPointPrev, tangent, 1));
				} else {
					holder.add(
						gridPointPrevCompl ?? convertToGridPoint(gridPointPrev, tangent, 1), 
						gridPoint);
				}
			}
			if(DEBUG) Log.Debug(" actualRoute=" + Utils.ToString(actualRoute));
			return result;
		}

		/// <summary>
		/// Tries the coarse grid first (factor 2), then the fine grid (factor 1). Both passes share
		/// the partial route, the step counters and extensionTries, so the second pass starts with
		/// the count the first pass left behind.
		/// </summary>
		private static bool findGridPoints(List<ScreenPoint> rawScreenRoute, List<GridPoint> longestRoute, LineDefinition lineDef, int gridPitch, out int[] stepsPerformed, out int extensionTries) {
			var potentialRoute = new GridPoint[rawScreenRoute.Count];
			stepsPerformed = new int[rawScreenRoute.Count];
			extensionTries = 0;

			// One scratch pair per route point lets the recursive search reuse GridPoint objects
			// instead of allocating on each try.
			var reusables = new List<Reusables>(rawScreenRoute.Count);
			for(int i = 0; i < rawScreenRoute.Count; i++) {
				reusables.Add(new Reusables());
			}
			if(findGridPoints(rawScreenRoute, potentialRoute, longestRoute, lineDef, gridPitch, false, reusables, stepsPerformed, ref extensionTries)) {
				return true;
			}
			// recall with extended grids...
			return findGridPoints(rawScreenRoute, potentialRoute, longestRoute, lineDef, gridPitch, true, reusables, stepsPerformed, ref extensionTries);
		}
		/// <summary>
		/// Picks the parallel grid line for the first segment, then recurses through
		/// findNextGridPoint. If nothing fits, it widens the intermediate bends and tries again
		/// while tries remain.
		/// </summary>
		private static bool findGridPoints(List<ScreenPoint> rawScreenRoute, GridPoint[] potentialRoute, List<GridPoint> longestRoute, LineDefinition lineDef, int gridPitch, bool useSmallGrid, List<Reusables> reusables, int[] stepsPerformed, ref int extensionTries) {
			int tangent = rawScreenRoute[0].tangentOut;
			int gridFactor = useSmallGrid ? 1 : 2;
			GridLinesHolder lineHolder;
			bool lineIsNew = false;
			if(!occupiedLines.TryGetValue(tangent, out lineHolder)) {
				occupiedLines.Add(tangent, new GridLinesHolder());
				lineIsNew = true;
			}

			// Both the start and the second bend are expressed in the grid of the first segment's
			// slope, so their y values name parallel lines.
			var startRef = findNearestGridPoint(rawScreenRoute[0], tangent, gridPitch, gridFactor);
			var tmpRef = new GridPoint(startRef);
			potentialRoute[0] = tmpRef;

			int startSteps = getGridSteps(rawScreenRoute[0].radiusY, gridPitch, gridFactor);
			var nextRef = findNearestGridPoint(rawScreenRoute[1], tangent, gridPitch, gridFactor);
			var nextSteps = getGridSteps(rawScreenRoute[1].radiusY, gridPitch, gridFactor);
			// The start and second bend each allow ±steps lines, derived from radiusY. The first
			// segment can only use lines inside both ranges.
			int topBoundary = Math.Min(startRef.y + startSteps, nextRef.y + nextSteps);
			int bottomBoundary = Math.Max(startRef.y - startSteps, nextRef.y - nextSteps);
			// The loop allows extensionLimit+1 widenings: 5 on the coarse grid and 3 on the fine
			// one, each adding gridFactor to the second bend's range.
			int extensionLimit = 2 * gridFactor;
			int extensionCnt = 0; 
			while(topBoundary < bottomBoundary && extensionCnt <= extensionLimit) {
				extensionCnt++;
				if(DEBUG) {
					Log.Debug($".. trying to extend first refractions points startRef={startRef}, nextRef={nextRef} (a try #{extensionCnt})");
				}
				nextSteps += gridFactor;
				topBoundary = Math.Min(startRef.y + startSteps, nextRef.y + nextSteps);
				bottomBoundary = Math.Max(startRef.y - startSteps, nextRef.y - nextSteps);
			}
			// With no shared line, the call to findNextGridPoint only records a partial longest
			// route.
			if(topBoundary < bottomBoundary) {
				if(DEBUG) {
					Log.Debug($".. cannot lay on the same line: startRef={startRef}, nextRef={nextRef}");
				}
				findNextGridPoint(1, rawScreenRoute, potentialRoute, longestRoute, lineDef.isReverse, gridPitch, useSmallGrid, stepsPerformed, reusables);
				return false;
			}

			// Starts in the middle of the overlap. For example, bottom -10, top -2 and factor 2
			// give steps 4 and a start at -10 + 2*2 = -6.
			int steps = (topBoundary - bottomBoundary) / gridFactor;
			startRef.y = bottomBoundary + steps / 2 * gridFactor;
			tmpRef.y = startRef.y;

			// internal grid lines traversing
			do {
				bool itemEmpty = true;
				int offset = 0;
				int offsetNeg = 0;
				// Tries the center, then +f, -f, +2f, -2f and so on, for steps+1 candidates, where
				// f is gridFactor.
				for(int i = 0; i <= steps; i++) {
					stepsPerformed[0]++;
					if(lineIsNew || lineHolder.isFree(tmpRef)) {
						if(findNextGridPoint(1, rawScreenRoute, potentialRoute, longestRoute, lineDef.isReverse, gridPitch, useSmallGrid, stepsPerformed, reusables)) {
							// Moves x along the line by the y shift times the slope.
							tmpRef.x += (startRef.y - tmpRef.y) * tangent;
							return true;
						}
					}
					if(itemEmpty) {
						offset += gridFactor;
						tmpRef.y = startRef.y + offset;
					} else {
						offsetNeg -= gridFactor;
						tmpRef.y = startRef.y + offsetNeg;
					}
					itemEmpty = !itemEmpty;
				}

				// A two-point route has no intermediate bends to widen, so extending cannot help.
				if(rawScreenRoute.Count <= 2) {
					// we can't guarantee that shifted-up route will be feasible, 
					// so better to terminate here
					break;
				}
				// trying to extend route
				if(DEBUG) {
					Log.Debug($".. trying to extend intermidiate refractions points (a try #{extensionTries})");
				}
				extensionTries++;
				// Each try widens every intermediate bend by 5% per try on each side. For example,
				// x 300, radiusX 50 and try 2 add 5 on each side, giving 245..355 and radiusX 55.
				// The change persists in lineDef.refractions.
				var extFactor = extensionTries * 0.05f;
				var leftX = lineDef.left.x + lineDef.left.radiusX;
				var rightX = lineDef.right.x - lineDef.right.radiusX;
				for(int i = 1; i < rawScreenRoute.Count - 1; i++) {
					var intExtScreenPoint = rawScreenRoute[i];
					var maxExt = (int)Math.Round(extFactor * intExtScreenPoint.radiusX);
					int left = intExtScreenPoint.x - intExtScreenPoint.radiusX - maxExt;
					int right = intExtScreenPoint.x + intExtScreenPoint.radiusX + maxExt;
					// Widening may not pass the inner edges of the end markers, but a bend is
					// never narrowed below its own current extent.
					if(left < leftX) {
						left = Math.Min(intExtScreenPoint.x - intExtScreenPoint.radiusX, leftX);
					}
					if(right > rightX) {
						right = Math.Max(intExtScreenPoint.x + intExtScreenPoint.radiusX, rightX);
					}
					intExtScreenPoint.radiusX = (int) Math.Round((right - left) * 0.5);
					intExtScreenPoint.x = intExtScreenPoint.radiusX + left;
				}
			} while(extensionTries <= lineDef.extensionTries);
			if(DEBUG) {
				Log.Debug($".. didn't find anything good with startRef={startRef}, nextRef={nextRef}");
			}
			return false;
		}

		/// <summary>
		/// Depth-first step for route point routeIndexToStartFrom. It keeps the previous segment on
		/// its chosen parallel line and slides this bend along it until the rest of the route fits.
		/// </summary>
		private static bool findNextGridPoint(int routeIndexToStartFrom,
				List<ScreenPoint> rawScreenRoute, GridPoint[] potentialRoute, List<GridPoint> longestRoute, bool isReverse, int gridPitch, bool usingSmallGrid,
				int[] stepsPerformed, List<Reusables> reusables) {
			if(routeIndexToStartFrom == rawScreenRoute.Count - 1) {
				return findLastGridPoint(rawScreenRoute, potentialRoute, longestRoute, isReverse, gridPitch, usingSmallGrid, stepsPerformed, reusables);
			}
			var tangentPrev = rawScreenRoute[routeIndexToStartFrom - 1].tangentOut;
			GridLinesHolder lineHolder;
			bool lineIsNew = false;
			if(!occupiedLines.TryGetValue(tangentPrev, out lineHolder)) {
				occupiedLines.Add(tangentPrev, new GridLinesHolder());
				lineIsNew = true;
			}
			var currentScreenPoint = rawScreenRoute[routeIndexToStartFrom];
			// Both points use even coordinates here, even on the fine-grid pass.
			var lastRef = convertToGridPoint_reuse(potentialRoute[routeIndexToStartFrom - 1], tangentPrev, reusables[routeIndexToStartFrom].gridPoint1, 2);
			var nextRef = findNearestGridPoint_reuse(currentScreenPoint, tangentPrev, gridPitch, 2, reusables[routeIndexToStartFrom].gridPoint2);
			var tmpRef = new GridPoint(nextRef);
			int steps = getGridSteps(currentScreenPoint.radiusX, gridPitch, 2);

			// Keeps the bend on the same parallel line as the previous point, so the segment
			// between them follows one grid line.
			tmpRef.y = lastRef.y;
			potentialRoute[routeIndexToStartFrom] = tmpRef;
			
			// The bend may slide ±steps along the line, based on radiusX. For example, with steps
			// 6 the search starts at nextRef.x and tries ±2, ±4 and ±6.
			int right = nextRef.x + steps;
			int left = nextRef.x - steps;
			if(right >= left) {
				var len = right - left;
				int rangeSteps = len / 2;
				nextRef.x = left + rangeSteps / 2*2;
				tmpRef.x = nextRef.x;

				bool isItemEmpty = true;
				int offset = 0;
				int offsetNeg = 0;
				for(int i = 0; i <= rangeSteps; i++) {
					stepsPerformed[routeIndexToStartFrom]++;
					// A slope with no holder yet has nothing claimed, so every candidate is free.
					if(lineIsNew || isFree(lineHolder, lastRef, tmpRef, isReverse)) {
						if(findNextGridPoint(routeIndexToStartFrom + 1, rawScreenRoute, potentialRoute, longestRoute, isReverse, gridPitch, usingSmallGrid, stepsPerformed, reusables)) {
							// Records where this segment leaves the previous bend, expressed in
							// the segment's own grid, for later conversion to a screen
							// intersection.
							longestRoute[routeIndexToStartFrom - 1].addComplementary(tangentPrev, lastRef);
							return true;
						}
					}
					if(isItemEmpty) {
						offset += 2;
						tmpRef.x = nextRef.x + offset;
					} else {
						offsetNeg -= 2;
						tmpRef.x = nextRef.x + offsetNeg;
					}
					isItemEmpty = !isItemEmpty;
				}
			} 
			// On failure, the partial route is kept if it reached at least as far as the longest
			// one so far.
			if(routeIndexToStartFrom >= longestRoute.Count) {
				updateLongestRoute(potentialRoute, longestRoute);
				longestRoute[routeIndexToStartFrom - 1].addComplementary(tangentPrev, lastRef);
			}
			return false;
		}
		/// <summary>
		/// Places the final point. It must lie on the previous segment's line within ±steps of the
		/// target, and then either the shifted position or nextRef.x - steps must be free.
		/// </summary>
		private static bool findLastGridPoint(List<ScreenPoint> rawScreenRoute, GridPoint[] potentialRoute, List<GridPoint> longestRoute, bool isReverse, int gridPitch, bool usingSmallGrid, int[] stepsPerformed, List<Reusables> reusables) {
			var currentRoutePointIndex = rawScreenRoute.Count - 1;
			var tangentPrev = rawScreenRoute[currentRoutePointIndex - 1].tangentOut;
			var gridFactor = usingSmallGrid ? 1 : 2;
			GridLinesHolder lineHolder;
			bool lineIsNew = false;
			if(!occupiedLines.TryGetValue(tangentPrev, out lineHolder)) {
				occupiedLines.Add(tangentPrev, new GridLinesHolder());
				lineIsNew = true;
			}
			var lastRef = convertToGridPoint_reuse(potentialRoute[currentRoutePointIndex - 1], tangentPrev, reusables[currentRoutePointIndex].gridPoint1, gridFactor);
			var nextRef = findNearestGridPoint_reuse(rawScreenRoute[currentRoutePointIndex], tangentPrev, gridPitch, gridFactor, reusables[currentRoutePointIndex].gridPoint2);
			var tmpRef = new GridPoint(nextRef);
			potentialRoute[currentRoutePointIndex] = tmpRef;
			int steps = getGridSteps(rawScreenRoute[currentRoutePointIndex].radiusY, gridPitch, gridFactor);

			int topBoundary = nextRef.y + steps;
			int bottomBoundary = nextRef.y - steps;
			// The previous segment's line misses the end marker's tolerance, so no placement is
			// possible.
			if(lastRef.y > topBoundary || lastRef.y < bottomBoundary) {
				return false;
			}
			tmpRef.y = lastRef.y;
			// Slides x along the slope to compensate for moving y onto lastRef's line.
			tmpRef.x += (nextRef.y - tmpRef.y) * tangentPrev;

			if(lineIsNew || isFree(lineHolder, lastRef, tmpRef, isReverse)) {
				stepsPerformed[currentRoutePointIndex]++;
				updateLongestRoute(potentialRoute, longestRoute);
				longestRoute[currentRoutePointIndex - 1].addComplementary(tangentPrev, lastRef);
				return true;
			} else {
				tmpRef.x = nextRef.x - steps;
				if(isFree(lineHolder, lastRef, tmpRef, isReverse)) {
					stepsPerformed[currentRoutePointIndex]++;
					updateLongestRoute(potentialRoute, longestRoute);
					longestRoute[currentRoutePointIndex - 1].addComplementary(tangentPrev, lastRef);
					return true;
				}
			}
			if(currentRoutePointIndex >= longestRoute.Count) {
				updateLongestRoute(potentialRoute, longestRoute);
				longestRoute[currentRoutePointIndex - 1].addComplementary(tangentPrev, lastRef);
			}
			return false;
		}
		/// <summary>
		/// For reverse lines the holder is queried with the ends swapped, matching how
		/// populateRefractions stores them.
		/// </summary>
		private static bool isFree(GridLinesHolder holder, GridPoint start, GridPoint end, bool reverse) {
			if(reverse) {
				return holder.isFree(end, start);
			} else {
				return holder.isFree(start, end);
			}
		}
		/// <summary>
		/// Copies the non-null prefix of potentialRoute, reusing existing longestRoute objects so
		/// complementary points added to them stay attached.
		/// </summary>
		private static void updateLongestRoute(GridPoint[] potentialRoute, List<GridPoint> longestRoute) {
			for(int i = 0; i < potentialRoute.Length; i++) {
				GridPoint curRef = potentialRoute[i];
				if(curRef == null) {
					break;
				}
				if(i < longestRoute.Count) {
					longestRoute[i].copy(curRef);
				} else {
					longestRoute.Add(new GridPoint(curRef));
				}
			}
		}
		#endregion

		#region grid calculation
		private static GridPoint findNearestGridPoint(ScreenPoint point, int tangent, float gridPitch, int gridFactor) {
			return findNearestGridPoint_reuse(point, tangent, gridPitch, gridFactor, new GridPoint(0, 0, 0));
		}
		/// <summary>
		/// Rotates screen coordinates into the grid of a slope: cos = 1/sec and sin = tangent/sec,
		/// scaled by gridPitch and rounded. For example, tangent 0, pitch 6 and (30,60) give y -10
		/// and x 5. Factor 2 rounds to even cells, so x 2.5 rounds to 2 and gives 4.
		/// </summary>
		private static GridPoint findNearestGridPoint_reuse(ScreenPoint point, int tangent, float gridPitch, int gridFactor, GridPoint gridPointToReuse) {
			var secant = getSecant(tangent);
			if(gridFactor == 1) {
				gridPointToReuse.y = (int)Math.Round((-point.y + tangent * point.x) / secant / gridPitch);
				gridPointToReuse.x = (int)Math.Round((tangent * point.y + point.x) / secant / gridPitch);
			} else {
				gridPointToReuse.y = (int)Math.Round((-point.y + tangent * point.x) / secant / (gridPitch * gridFactor)) * gridFactor;
				gridPointToReuse.x = (int)Math.Round((tangent * point.y + point.x) / secant / (gridPitch * gridFactor)) * gridFactor;
			}
			gridPointToReuse.tangent = tangent;
			return gridPointToReuse;
		}
		private static GridPoint convertToGridPoint(GridPoint gridPoint, int convertToTangent, int gridFactor) {
			return convertToGridPoint_reuse(gridPoint, convertToTangent, new GridPoint(0, 0, convertToTangent), gridFactor);
		}
		/// <summary>
		/// Re-expresses a grid point in another slope's grid using the cosine and sine of the angle
		/// difference, (1+t·t')/s2 and (t-t')/s2.
		/// </summary>
		private static GridPoint convertToGridPoint_reuse(GridPoint gridPointRef, int tangentNew, GridPoint gridPointToConvert, int gridFactor) {
			var tangent = gridPointRef.tangent;
			var s2 = (getSecant(tangent) * getSecant(tangentNew));
			var cosine = 1 + tangentNew * tangent;
			if(gridFactor == 1) {
				gridPointToConvert.x = (int)Math.Round((cosine * gridPointRef.x + (tangent - tangentNew) * gridPointRef.y) / s2);
				gridPointToConvert.y = (int)Math.Round(((tangentNew - tangent) * gridPointRef.x + cosine * gridPointRef.y) / s2);
			} else {
				gridPointToConvert.x = (int)Math.Round(
					(cosine * gridPointRef.x / gridFactor + (tangent - tangentNew) * gridPointRef.y / gridFactor) / s2) * gridFactor;
				gridPointToConvert.y = (int)Math.Round(
					((tangentNew - tangent) * gridPointRef.x / gridFactor + cosine * gridPointRef.y / gridFactor) / s2) * gridFactor;
			}
			gridPointToConvert.tangent = tangentNew;
			return gridPointToConvert;
		}
		/// <summary>
		/// Converts both grid points to screen points and intersects their lines; each line's slope
		/// is its own tangent.
		/// </summary>
		private static void convertToPoint(GridPoint gridPointFrom1, GridPoint gridPointFrom2, ScreenPoint pointTo, float gridPitch) {
			var tangentFrom = gridPointFrom1.tangent;
			var tangentTo = gridPointFrom2.tangent;
			var sc = getSecant(tangentFrom);
			int pxTmp = (int)Math.Round(gridPointFrom1.x * gridPitch);
			int pyTmp = (int)Math.Round(gridPointFrom1.y * gridPitch);
			// added, because in such cases would get NaN because of secantTo=0
			if(tangentFrom == tangentTo) {
				pointTo.x = (int) Math.Round((tangentFrom * pyTmp + pxTmp) / sc);
				pointTo.y = (int) Math.Round((-pyTmp + tangentFrom * pxTmp) / sc);
				return;
			}

			var sd = getSecant(tangentTo);
			int pxcTmp = (int)Math.Round(gridPointFrom2.x * gridPitch);
			int pycTmp = (int)Math.Round(gridPointFrom2.y * gridPitch);
			var point1 = new ScreenPoint((int)Math.Round((tangentFrom * pyTmp + pxTmp) / sc), 
				(int)Math.Round((-pyTmp + tangentFrom * pxTmp) / sc));
			var point2 = new ScreenPoint((int)Math.Round((tangentTo * pycTmp + pxcTmp) / sd),
				(int)Math.Round((-pycTmp + tangentTo * pxcTmp) / sd));

			// Solving tF(x-x1)+y1 = tT(x-x2)+y2 for x gives k; y then follows from the first line.
			float k = (point2.y - tangentTo * point2.x - point1.y + tangentFrom * point1.x) / (float)(tangentFrom - tangentTo);
			pointTo.x = (int)Math.Round(k);
			pointTo.y = (int)Math.Round(tangentFrom * (k - point1.x) + point1.y);
		}
		/// <summary>
		/// Like the two-point version, but it derives the second line itself by rotating the grid
		/// point into the grid of pointTo.tangentOut.
		/// </summary>
		private static void convertToPoint(GridPoint gridPointFrom, ScreenPoint pointTo, float gridPitch) {
			var tangentFrom = gridPointFrom.tangent;
			var tangentTo = pointTo.tangentOut;
			var sc = getSecant(tangentFrom);
			int px = (int)Math.Round(gridPointFrom.x * gridPitch);
			int py = (int)Math.Round(gridPointFrom.y * gridPitch);
			// added, because in such cases would get NaN because of secantTo=0
			if(tangentFrom == tangentTo) {
				pointTo.x = (int)Math.Round((tangentFrom * py + px) / sc);
				pointTo.y = (int)Math.Round((-py + tangentFrom * px) / sc);
				return;
			}

			var sd = getSecant(tangentTo);
			var s2 = sc * sd;
			var cosine = 1 + tangentFrom * tangentTo;
			int pxTmp = (int)Math.Round(gridPitch * (int)Math.Round((cosine * gridPointFrom.x + (tangentFrom - tangentTo) * gridPointFrom.y) / s2));
			int pyTmp = (int)Math.Round(gridPitch * (int)Math.Round(((tangentTo - tangentFrom) * gridPointFrom.x + cosine * gridPointFrom.y) / s2));

			var point1 = new ScreenPoint((int)Math.Round((tangentFrom * py + px) / sc), 
				(int)Math.Round((-py + tangentFrom * px) / sc));
			var point2 = new ScreenPoint((int)Math.Round((tangentTo * pyTmp + pxTmp) / sd),
				(int)Math.Round((-pyTmp + tangentTo * pxTmp) / sd));

			float k = (point2.y - tangentTo * point2.x - point1.y + tangentFrom * point1.x) / (float) (tangentFrom - tangentTo);
			pointTo.x = (int)Math.Round(k);
			pointTo.y = (int)Math.Round(tangentFrom * (k - point1.x) + point1.y);
		}

		/// <summary>
		/// Converts a radius into allowed grid offsets, leaving one factor of margin. For example,
		/// with pitch 6, radius 50 gives 8 then 7 at factor 1, and 4*2=8 then 6 at factor 2. A
		/// result of at most one factor is kept unchanged.
		/// </summary>
		private static int getGridSteps(int distance, float gridPitch, int gridFactor) {
			var steps = gridFactor == 1 ? (int)Math.Round(distance / gridPitch, MidpointRounding.AwayFromZero) :
				(int)Math.Round(distance / (gridPitch * gridFactor), MidpointRounding.AwayFromZero) * gridFactor;
			return steps > gridFactor ? steps - gridFactor : steps;
		}
		/// <summary>
		/// Returns the holder for a slope, creating and registering an empty one on first use.
		/// </summary>
		private static GridLinesHolder GetHolder(int tangent) {
			GridLinesHolder holder;
			if(!occupiedLines.TryGetValue(tangent, out holder)) {
				holder = new GridLinesHolder();
				occupiedLines.Add(tangent, holder);
			}
			return holder;
		}
		/// <summary>
		/// Returns sqrt(t²+1), so tangent 1 gives about 1.414 and tangent 0 gives 1.
		/// </summary>
		private static float getSecant(int tangent) {
			if(tangent == 0) {
				return 1;
			} else {
				return (float)Math.Sqrt(tangent * tangent + 1);
			}
		}
		#endregion
	}
}
