using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UniversalClient.Tests")]
