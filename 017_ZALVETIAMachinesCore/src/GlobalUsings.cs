// The start response and the win lines stand once, in the reels engine (076): the callers here
// name them within their own namespaces.
global using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;
global using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
global using ColoringLine = ReelsEngine.Lines.ColoringLine;
