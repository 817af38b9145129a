using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UniversalClient.Tests")]
[assembly: InternalsVisibleTo("Intellect.Tests")]
