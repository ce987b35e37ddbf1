/*
 * Console harness for TapiController over the AddTapi stub. Each command-line argument becomes a
 * stub line, and the names AddTapiClient returns are printed. After that, each input line is a
 * command: open, dial, drop and close go to the controller, while ring and answer act as the line
 * device to produce an incoming call. Connection and call events print to the console.
 */
using System;
using CylaRio.Domain;
using CylaRio.TAPI;
using Traysoft.AddTapi;

namespace CylaRio.Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            foreach (string name in args)
            {
                // The constructor adds the line to TapiApp.Lines, so the object need not be kept.
                new TapiLine(name);
            }

            foreach (string name in new AddTapiClient().GetLines())
            {
                Console.WriteLine("line: " + name);
            }

            IPbxController controller = new TapiController();
            controller.AddConnectionStateHandler((sender, e) => Console.WriteLine("connected: " + e.Connected));
            TapiLine line = null;
            TapiCall incoming = null;
            string input;
            while ((input = Console.ReadLine()) != null)
            {
                // Splitting into at most two parts keeps everything after the first space, so
                // "ring 5550100 Ann Lee" gives "ring" and rest "5550100 Ann Lee". The ring case
                // then splits that again into the number and the name.
                string[] words = input.Split(' ', 2);
                string rest = words.Length > 1 ? words[1] : "";
                switch (words[0])
                {
                    case "open":
                        // Find gives null for an unknown name, and ring and answer then do
                        // nothing.
                        line = TapiApp.Lines.Find(current => current.Name == rest);
                        controller.PrepareConnection(rest);
                        controller.AddCallEventHandler(Print);
                        controller.OpenConnection();
                        break;
                    case "dial":
                        controller.Dial(rest, null);
                        break;
                    case "drop":
                        controller.Drop(null);
                        break;
                    case "close":
                        controller.CloseConnection();
                        break;
                    case "ring":
                        string[] caller = rest.Split(' ', 2);
                        incoming = line?.Ring(caller[0], caller.Length > 1 ? caller[1] : "");
                        break;
                    case "answer":
                        incoming?.Answer();
                        break;
                }
            }
        }

        private static void Print(object sender, CallEvent e)
        {
            Console.WriteLine($"{e.State} call {e.CallId}: caller {e.Caller} {e.CallerName}, called {e.Called} {e.CalledName}");
        }
    }
}
