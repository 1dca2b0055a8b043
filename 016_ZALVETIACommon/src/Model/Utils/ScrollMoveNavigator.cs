/*
 * Snaps a scroll area to precomputed stop positions. The constructor splits the scrollable range
 * into stops one item size apart. GoToNext and GoToPrevious shift the current content offset by a
 * number of item sizes taken from ScrollMoveType, then scroll to the stop nearest that target.
 * ToEnd passed explicitly jumps straight to the last or first stop.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene.V2.Widgets;

namespace ZALVETIA.Common.Model.Utils
{
	public class ScrollMoveNavigator
	{
		private readonly ScrollArea _scrollArea;

		//Расчерченные на сегментами первоночальные позиции скрола
		protected readonly List<Vector2D> ItemsPositions = new List<Vector2D>();

		private readonly ScrollMoveType _defaultMoveType;
		private readonly Size _itemSize;

		public ScrollMoveNavigator(ScrollArea scrollArea, Size itemSize, ScrollMoveType moveType = ScrollMoveType.None)
		{
			_scrollArea = scrollArea;
			_defaultMoveType = moveType;
			_itemSize = itemSize;

			// Furthest offset per axis, content size minus viewport size. It is negative on an
			// axis where the content is smaller than the viewport.
			var ultimatePosition = new Vector2D(scrollArea.ContentSize.Size().Width - scrollArea.Size.Width, scrollArea.ContentSize.Size().Height - scrollArea.Size.Height);
			var initialPosition = Vector2D.Zero;

			// Both axes step together, and the loop runs until every axis with a non-zero item size
			// passes its limit, holding an axis at its limit once passed;
			// with 200-wide items and a 600 limit it adds 0, 200, 400 and 600.
			for (int i = 1; (itemSize.Width > 0 && initialPosition.X <= ultimatePosition.X) || (itemSize.Height > 0 && initialPosition.Y <= ultimatePosition.Y); i++)
			{
				// Each stop is clamped to the furthest offset, or to zero where that offset is
				// negative.
				ItemsPositions.Add(new Vector2D(Math.Min(initialPosition.X, Math.Max(ultimatePosition.X, 0)), Math.Min(initialPosition.Y, Math.Max(ultimatePosition.Y, 0))));
				initialPosition = new Vector2D(itemSize.Width * i, itemSize.Height * i);
			}

			// The raw furthest offset is always appended as the last stop, so the loop's example
			// ends 0, 200, 400, 600, 600. With both item sizes 0 the loop adds nothing and this is
			// the only stop.
			ItemsPositions.Add(ultimatePosition);
		}

		public void GoToNext(ScrollMoveType moveType = ScrollMoveType.None)
		{
			if (moveType == ScrollMoveType.ToEnd)
			{
				_scrollArea.ScrollTo(ItemsPositions[ItemsPositions.Count - 1]);
				return;
			}
			GoToInternal(GetVectorOffset(moveType));
		}

		public void GoToPrevious(ScrollMoveType moveType = ScrollMoveType.None)
		{
			if (moveType == ScrollMoveType.ToEnd)
			{
				_scrollArea.ScrollTo(ItemsPositions[0]);
				return;
			}
			GoToInternal(GetVectorOffset(moveType, true));
		}

		private Vector2D GetVectorOffset(ScrollMoveType moveType, bool isPrevious = false)
		{
			if (moveType == ScrollMoveType.None)
				moveType = _defaultMoveType;

			// The enum value is the number of item sizes to move, so LittleStep moves one and
			// BigStep three. A previous move negates that number.
			var moveMod = (int) moveType;
			if (isPrevious)
				moveMod = -moveMod;

			return new Vector2D(_itemSize.Width * moveMod, _itemSize.Height * moveMod);
		}

		private void GoToInternal(Vector2D moveOffset)
		{
			// Adds the step to the current offset, so a target between stops goes to whichever
			// stop is nearest.
			var nextPosition = _scrollArea.ContentOffset + moveOffset;
			GoToNearestItemPosition(nextPosition);
		}

		protected void GoToNearestItemPosition(Vector2D nextPosition)
		{
			var index = GetNearestItemPosition(nextPosition);
			_scrollArea.ScrollTo(ItemsPositions[index]);
		}

		protected int GetNearestItemPosition(Vector2D nextPosition)
		{
			// A later stop replaces the current best only when it is strictly closer on either
			// axis, not by total distance, so ties keep the earlier index. For stops 0, 200 and
			// 400 on X and a target of 250, it picks 200.
			var index = 0;
			var minOffset = CalculateOffset(ItemsPositions[0], nextPosition);

			for (int i = 0; i < ItemsPositions.Count; i++)
			{
				var offset = CalculateOffset(ItemsPositions[i], nextPosition);
				if (offset.X < minOffset.X || offset.Y < minOffset.Y)
				{
					minOffset = offset;
					index = i;
				}
			}

			return index;
		}

		protected Vector2D CalculateOffset(Vector2D startPosition, Vector2D nextPosition)
		{
			// Per-axis absolute difference, kept as a vector so the axes can be compared
			// separately.
			var tempPosition = startPosition - nextPosition;
			return new Vector2D(Math.Abs(tempPosition.X), Math.Abs(tempPosition.Y));
		}
	}

	public enum ScrollMoveType
	{
		None = 0,
		LittleStep = 1,
		// One page a move (the profile's badge pages).
		One = LittleStep,
		BigStep = 3,
		/// <summary>
		/// Handled before any offset is computed, but only when passed explicitly to GoToNext or
		/// GoToPrevious.
		/// </summary>
		ToEnd = 128
	}
}
