// Stand-in for the print add-in's installer (Setup.exe in the installer zip the update downloads):
// a managed program, so that Mono starts it from the extracted folder (which keeps no executable
// bit). It prints that it ran, as which path and with which arguments, on the standard output it
// inherits from its starter.
using System;

class Setup
{
    static void Main(string[] args)
    {
        Console.WriteLine("setup: started as " + Environment.GetCommandLineArgs()[0] + " with arguments (" + string.Join(" ", args) + ")");
    }
}
