// Stand-in for the headspace sampler device: serves its registers and takes "set ADDR VALUE" lines,
// so a person can play the sampler's own signals.
using System;
using System.Threading;

namespace HeadspaceSampler
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new SamplerServer(args.Length > 0 ? int.Parse(args[0]) : 5020);
            Console.WriteLine($"顶空进样器(模拟) 127.0.0.1:{server.Port}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 3 && parts[0] == "set" && ushort.TryParse(parts[1], out ushort address) && short.TryParse(parts[2], out short value))
                {
                    server[address] = value;
                }
                else
                {
                    Console.WriteLine("set ADDR VALUE");
                }
            }

            Thread.Sleep(Timeout.Infinite);
        }
    }
}
