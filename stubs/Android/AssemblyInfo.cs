// The stand-ins of Java libraries that run on this host read what the host's Java types keep.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("OkHttp")]
