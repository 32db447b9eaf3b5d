using System.Runtime.CompilerServices;

// the tests run the compiler and the reporter, which are internal
[assembly: InternalsVisibleTo("Vision.Tests")]
