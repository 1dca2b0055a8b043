using System.Runtime.CompilerServices;

// The machines' tests play a machine's own internal state machines (respins) as its components make them.
[assembly: InternalsVisibleTo("Machines.Tests")]
