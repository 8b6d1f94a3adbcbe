// The phone's prompt: `dotnet run --project stubs/Phone [-- --package NAME] [--data FOLDER]`. The data
// folder may also come from PHONE_DATA; it defaults to phone-data under the current folder.
using System;
using System.IO;
using PhoneHost;

var dataDirectory = Environment.GetEnvironmentVariable("PHONE_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "phone-data");
string packageName = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--package") packageName = args[i + 1];
    if (args[i] == "--data") dataDirectory = args[i + 1];
}

var phone = new Phone(dataDirectory, packageName);
Console.WriteLine("Phone with " + phone.PackageName + " installed; data in " + dataDirectory + ". Type help for the commands.");
while (true)
{
    Console.Write("phone> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit") break;
    var output = phone.Execute(line);
    if (output.Length > 0) Console.WriteLine(output);
}
