using System.Runtime.CompilerServices;

// The graphics tests build the OpenGL device as a platform does, with its internal parts.
[assembly: InternalsVisibleTo("Graphics.Tests")]
[assembly: InternalsVisibleTo("EngineSystems.Tests")]
