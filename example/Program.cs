// The host's part: opens the drawing named by the first argument as the active document with an
// editor on the console, runs each command typed on a line, and at end of input saves the drawing to
// the second argument. Usage: Example <drawing.json> <out.json>
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

Database database = Database.Load(args[0]);
Application.DocumentManager.MdiActiveDocument = new Document(new Editor(Console.In, Console.Out), database);
var commands = typeof(Civil3DSample.Commands).Assembly.GetTypes()
    .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
    .Where(method => method.GetCustomAttribute<CommandMethodAttribute>() != null)
    .ToDictionary(method => method.GetCustomAttribute<CommandMethodAttribute>().GlobalName, StringComparer.OrdinalIgnoreCase);
string line;
while ((line = Console.ReadLine()?.Trim()) != null)
{
    if (line == "")
        continue;
    if (!commands.TryGetValue(line, out MethodInfo command))
        Console.Write($"\nUnknown command: {line}");
    else
    {
        try { command.Invoke(null, null); }
        catch (TargetInvocationException e) { Console.Write($"\n{e.InnerException.GetType().Name}: {e.InnerException.Message}"); }
    }
    Console.WriteLine();
}
database.Save(args[1]);
