using System;
using NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit;
using NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit.Status;

// Prints the status of the given status file, or of each module found on the local drives.
if (args.Length > 0)
{
    Print(SwissbitHardwareDevice.GetStatus(args[0]));
}
else
{
    foreach (var device in SwissbitHardwareDevice.GetLocalSecuritySystems())
    {
        Print(device);
    }
}

static void Print(ISwissbitStatus status)
{
    Console.WriteLine(status);
    foreach (var property in typeof(ISwissbitStatus).GetProperties())
    {
        var value = property.GetValue(status);
        Console.WriteLine($"{property.Name}: {(value is byte[] bytes ? Convert.ToHexString(bytes) : value)}");
    }
}
