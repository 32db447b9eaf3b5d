using System.Runtime.CompilerServices;

// the tests load the factory tab's view model, which is internal
[assembly: InternalsVisibleTo("Vision.Tests")]
