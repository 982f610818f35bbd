// Example for the BriroRia library (it plays the ServiceBuilder host): imports a WSDL into a RODL
// library and prints the library, or the error.
// mono ImportWsdl.exe <wsdl path or URL> [nillableWrappers 0|1] [allBindings 0|1] [libraryName] [namespace] [stringType]
using System;
using BriroRia.ServiceBuilder;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: ImportWsdl <wsdl path or URL> [nillableWrappers 0|1] [allBindings 0|1] [libraryName] [namespace] [stringType]");
            return 2;
        }
        string Argument(int index, string fallback) => args.Length > index ? args[index] : fallback;
        SBInterface importer = new SBInterface();
        bool imported = importer.ImportWsdl(args[0], Argument(1, "1") == "1", Argument(2, "0") == "1", Argument(3, ""), Argument(4, ""), Argument(5, "UTF8String"));
        Console.WriteLine(imported ? importer.ResultRODL : importer.LastError);
        return imported ? 0 : 1;
    }
}
