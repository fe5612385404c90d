[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Sage.Data.Exchange.Tests")]
