/*
 * Checks that the settings file exists, then passes its path to a Controller that generates the
 * instances.
 */
using System;
using System.IO;

namespace SchedulingWithAlternatives
{   
    public class Program
    {
        public static void Main(string[] args)
        {
            string settingsFilePath = "Settings.txt";

            if (!File.Exists(settingsFilePath))
            {
                Console.WriteLine("Missing file '" + settingsFilePath + "' !");
                // On a missing file, waits for a key press so the message stays readable, then
                // exits without generating anything.
                Console.WriteLine("Press any key to continue...");
                Console.ReadKey();
                return;
            }

            Controller projectsController = new Controller(settingsFilePath);
            projectsController.GenerateInstances();
        }
    }
}
