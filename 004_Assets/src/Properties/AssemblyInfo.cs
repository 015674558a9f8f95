using System.Runtime.CompilerServices;

// The skeleton stage (VoronoiDiagramImplementation, EdgeFilter, SkeletonProccessor, the skeleton
// filters, ContourDataConnection and Connector) is internal; the tests reach it.
[assembly: InternalsVisibleTo("MagicMirror.Tests")]
