// Stand-in for the headspace sampler device: a Modbus TCP server of holding registers on 127.0.0.1.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace HeadspaceSampler
{
    /// <summary>
    /// Answers function 3 (read holding registers) and 6 (write single register) and prints each
    /// write as ADDR=VALUE; port 0 picks a free port, given in Port.
    /// </summary>
    public class SamplerServer
    {
        private readonly short[] registers = new short[65536];
        private readonly TcpListener listener;

        public SamplerServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptAsync);
        }

        public int Port { get; }

        public short this[int address]
        {
            get => registers[address];
            set => registers[address] = value;
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var header = new byte[7];
                try
                {
                    while (true)
                    {
                        stream.ReadExactly(header);
                        var request = new byte[(header[4] << 8 | header[5]) - 1];
                        stream.ReadExactly(request);
                        stream.Write(Answer(header, request));
                    }
                }
                catch (Exception)
                {
                    // The client went away.
                }
            }
        }

        private byte[] Answer(byte[] header, byte[] request)
        {
            byte function = request[0];
            int address = request[1] << 8 | request[2];
            int value = request[3] << 8 | request[4];
            byte[] pdu;
            // This stub serves any read count that fits the register space, while the Modbus
            // specification limits a function-3 read to 1..125 registers and answers larger counts
            // with exception 3.
            if (function == 3 && value >= 1 && address + value <= registers.Length)
            {
                pdu = new byte[2 + 2 * value];
                pdu[0] = function;
                pdu[1] = (byte)(2 * value);
                for (int i = 0; i < value; i++)
                {
                    pdu[2 + 2 * i] = (byte)(registers[address + i] >> 8);
                    pdu[3 + 2 * i] = (byte)registers[address + i];
                }
            }
            else if (function == 6)
            {
                registers[address] = (short)value;
                Console.WriteLine($"{address}={(short)value}");
                pdu = request[..5];
            }
            else
            {
                pdu = new byte[] { (byte)(function | 0x80), (byte)(function == 3 ? 2 : 1) };
            }

            var answer = new byte[7 + pdu.Length];
            Array.Copy(header, answer, 4);
            answer[4] = (byte)((pdu.Length + 1) >> 8);
            answer[5] = (byte)(pdu.Length + 1);
            answer[6] = header[6];
            pdu.CopyTo(answer, 7);
            return answer;
        }
    }
}
