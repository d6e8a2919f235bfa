// Stand-in for the VelviVia game client: prints that it started, with its working directory and arguments, and exits.
namespace MinoFen;

internal static class Program
{
    private static void Main(string[] args)
    {
        System.Console.WriteLine($"VelviVia client started in {System.Environment.CurrentDirectory} with arguments: {string.Join(" ", args)}");
    }
}
