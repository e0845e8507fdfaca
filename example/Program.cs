// Does the terminal program's part: hands the plug-in a console log and the host terminal and
// restaurant named by the arguments (terminal name, restaurant name, department code), loads the
// plug-in, waits for a line or the end of input, and unloads it.
using System;
using Resto.Front.Api;

PluginContext.Log = new ConsoleLog();
PluginContext.Operations = new Operations(args[0], args[1], args[2]);
using (new Plugin.EntryPoint())
{
    Console.ReadLine();
}

class ConsoleLog : ILog
{
    public void Info(string message) => Console.WriteLine("INFO  " + message);
    public void Warn(string message) => Console.WriteLine("WARN  " + message);
    public void Error(string message) => Console.WriteLine("ERROR " + message);
    public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + " " + exception);
}

class Operations(string terminal, string restaurant, string departmentCode) : IOperationService
{
    private readonly Terminal _terminal = new Terminal { Id = Guid.NewGuid(), Name = terminal };

    public Terminal GetHostTerminal() => _terminal;
    public Restaurant GetHostRestaurant() => new Restaurant { Name = restaurant, DepartmentCode = departmentCode };
}
