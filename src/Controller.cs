/*
 * Generates instances from a settings file. It reads the problem type, sends RCPSP to the managed
 * generator and IPPS to a native routine after loading IPPS settings, and turns failures into
 * console messages. Each step builds its own SettingsProvider from the stored path, so that path
 * is the only shared state. An ApplicationException is reported as a plain message. Any other
 * exception is reported with its type name and sets the exit code to 1. Both cases wait for a key
 * press.
 */
using System;
using System.Runtime.InteropServices;
using SchedulingWithAlternatives.ProblemHandlers;

namespace SchedulingWithAlternatives
{
    public class Controller
    {
        #region Member variables
        /// <summary>
        /// The path given at construction; every settings read in this class goes through it.
        /// </summary>
        protected string settingsFilePath;
        #endregion
        #region External methods
        /// <summary>
        /// Resolved at the first call from a library named P2SchedGen, following the platform's
        /// naming rules. A missing library or entry point throws DllNotFoundException or
        /// EntryPointNotFoundException at the call. Neither is an ApplicationException, so the
        /// general handler reports it and sets exit code 1.
        /// </summary>
        [DllImport("P2SchedGen")]
        internal static extern void generateTests();
        #endregion
        #region Public methods
        /// <summary>
        /// Creates a controller that reads its settings from the given file.
        /// </summary>
        /// <param name="settingsFilePath">A path of the settings file.</param>
        internal Controller(string settingsFilePath)
        {
            this.settingsFilePath = settingsFilePath;
        }

        /// <summary>
        /// Generates instances of the problem type defined by "ProblemType" in the "AppSettings" 
        /// section of the settings file.
        /// </summary>
        internal void GenerateInstances()
        {
            try
            {
                SettingsProvider settingsProvider = new SettingsProvider(settingsFilePath);
                string problemType = settingsProvider.GetStringValueFromAppSettings("ProblemType");

                // The type string read from AppSettings decides the branch; a null value throws
                // NullReferenceException, which is reported as unexpected.
                GenerateInstances(problemType);
            }
            catch (ApplicationException appExc)
            {
                Console.WriteLine(appExc.Message);
                Console.WriteLine("Press any key to continue...");
                Console.ReadKey();
            }
            catch (Exception exc)
            {
                Console.WriteLine("Unexpected exception during instances generation!");
                Console.WriteLine(exc.GetType().Name + ": " + exc.Message);
                Environment.ExitCode = 1;
                Console.WriteLine("Press any key to continue...");
                Console.ReadKey();
            }
        }
        #endregion
        #region Protected (internal) methods - encapsulated methods, not to be called from outside
        
        protected void GenerateInstances(string problemType)
        {
            // ToUpper makes the match case-insensitive, so "rcpsp" and "Rcpsp" both choose the
            // RCPSP branch.
            switch (problemType.ToUpper())
            {
                case "RCPSP":
                    GenerateRcpspInstances(settingsFilePath);
                    break;
                case "IPPS":
                    GenerateIppsInstances(settingsFilePath);
                    break;
                // An unknown type is only reported; Environment.ExitCode is not changed in this
                // branch.
                default:
                    Console.WriteLine("Problem type '" + problemType + "' not supported!");
                    Console.WriteLine("Supported problem types: RCPSP ; IPPS .");
                    Console.WriteLine("Press any key to continue...");
                    Console.ReadKey();
                    break;
            }
        }

        protected void GenerateRcpspInstances(string settingsFilePath)
        {
            SettingsProvider settingsProvider = new SettingsProvider(settingsFilePath);
            string outputDirectoryPath = settingsProvider.GetPathValueFromAppSettings("OutputDirectory");

            OptimizationProblemGenerator probGen = new OptimizationProblemGenerator();
            GeneratorSettingsRcpsp generatorSettings = new GeneratorSettingsRcpsp(settingsFilePath);
            generatorSettings.LoadSettings();
            // The EvaluateInstances flag from AppSettings is read as a bool and passed to the
            // generator together with the RCPSP settings, which are loaded before being handed on.
            probGen.GenerateInstances(outputDirectoryPath, settingsProvider.GetBoolValueFromAppSettings("EvaluateInstances"), generatorSettings);
        }

        protected void GenerateIppsInstances(string settingsFilePath)
        {
            SettingsProvider settingsProvider = new SettingsProvider(settingsFilePath);
            string outputDirectoryPath = settingsProvider.GetPathValueFromAppSettings("OutputDirectory");

            GeneratorSettingsIpps generatorSettings = new GeneratorSettingsIpps(settingsFilePath);
            generatorSettings.LoadSettings();
            
            // The native routine takes no arguments, so neither the output path nor the loaded
            // IPPS settings are passed to it.
            generateTests();
        }

        protected void EvaluateInstances()
        {
            // Uses RCPSP parsing settings to evaluate the instance files in the output directory;
            // the property table is written there by OptimizationProblemEvaluator.
            GeneratorSettingsRcpsp generatorSettings = new GeneratorSettingsRcpsp(settingsFilePath);
            SettingsProvider settingsProvider = new SettingsProvider(settingsFilePath);
            string outputDirectoryPath = settingsProvider.GetPathValueFromAppSettings("OutputDirectory");

            generatorSettings.LoadSettings();
            OptimizationProblemEvaluator evaluator = new OptimizationProblemEvaluator();
            evaluator.EvaluateInstances(outputDirectoryPath, generatorSettings);
        }
        #endregion
    }
}
