// Starts the game in a terminal: boots it on a data folder, then reads the player's commands from standard input.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string data = Path.Combine(home, ".water");
            Start.Settings.Cloud = Path.Combine(home, ".water-cloud");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data":
                        data = args[i + 1];
                        break;
                    case "--remote":
                        Start.Settings.Remote = args[i + 1];
                        break;
                    case "--subscription-server":
                        Start.Settings.SubscriptionServer = args[i + 1];
                        break;
                    case "--cloud":
                        Start.Settings.Cloud = args[i + 1];
                        break;
                    case "--consent":
                        Start.Settings.Consent = args[i + 1];
                        break;
                }
            }
            Start.Boot(data, true);
            Console.Write(Start.Show());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Console.Write(Start.Execute(line));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetBaseException().Message);
                }
            }
            Start.Execute("pause");
        }
    }
}
