// STAND-IN: inicia o stand-in do servidor EVVEREX Receiver ou o do site do portal (ver README.md)
using System;
using System.Threading;

namespace stubs
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "receptor")
                new ReceptorEvverex(int.Parse(args[1]), args[2], args.Length > 3 && args[3] == "--protocolo-antigo");
            else if (args.Length == 4 && args[0] == "portal")
                new PortalSite(int.Parse(args[1]), args[2], args[3]);
            else
            {
                Console.Error.WriteLine("uso: stubs.exe receptor PORTA_TCP SENHA [--protocolo-antigo]");
                Console.Error.WriteLine("     stubs.exe portal PORTA_HTTP SENHA_PLUGIN ARQUIVO_COMANDOS");
                return 2;
            }
            Console.WriteLine(args[0] + " escutando em 127.0.0.1:" + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
