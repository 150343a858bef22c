// The host's part: opens a model file, finds the plug-ins in BrineTia.dll through MEF and, for each
// id given, prints each property in name order: id, name, double, integer and string, tab-separated.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using Tekla.Structures.CustomPropertyPlugin;
using Tekla.Structures.Model;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <model.json> <id>...");
    return 1;
}

Model.Open(args[0]);
AssemblyCatalog catalog = new AssemblyCatalog(Path.Combine(AppContext.BaseDirectory, "BrineTia.dll"));
CompositionContainer container = new CompositionContainer(catalog);
List<Lazy<ICustomPropertyPlugin, IDictionary<string, object>>> plugins = container
    .GetExports<ICustomPropertyPlugin, IDictionary<string, object>>()
    .OrderBy(export => (string)export.Metadata["CustomProperty"], StringComparer.Ordinal)
    .ToList();

foreach (string arg in args.Skip(1))
{
    int id = int.Parse(arg, CultureInfo.InvariantCulture);
    foreach (Lazy<ICustomPropertyPlugin, IDictionary<string, object>> plugin in plugins)
    {
        Console.WriteLine(string.Join("\t", id, plugin.Metadata["CustomProperty"],
            plugin.Value.GetDoubleProperty(id).ToString(CultureInfo.InvariantCulture),
            plugin.Value.GetIntegerProperty(id).ToString(CultureInfo.InvariantCulture),
            plugin.Value.GetStringProperty(id)));
    }
}
return 0;
