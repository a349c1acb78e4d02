namespace Microsoft.Office.Core { public interface _IMsoOleAccDispObj { } }
