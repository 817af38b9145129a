using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("IntellectGuiHost.Tests")]
[assembly: InternalsVisibleTo("Intellect.Tests")]
