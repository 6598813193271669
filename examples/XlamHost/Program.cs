// Does the spreadsheet add-in's part, which COM does on Windows: creates LicenseValidator through
// IServer, calls the member named on the command line and prints what it returns.
using System;
using XlamLicenseClient;

var member = args.Length == 1 ? typeof(IServer).GetMethod(args[0]) : null;
if (member == null)
{
    Console.WriteLine("Usage: XlamHost.exe Validate|LaunchActivator|Test|GetLicenseType|GetCustomerName|GetCustomerEmail");
    return 2;
}
IServer server = new LicenseValidator();
var result = member.Invoke(server, null);
if (result != null)
    Console.WriteLine(result);
return 0;
