using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("IntellectGuiHost.Tests")]
