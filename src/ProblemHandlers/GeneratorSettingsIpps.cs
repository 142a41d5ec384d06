using System;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    /// <summary>
    /// A class for reading and using settings of the instance generator for integrated production and process scheduling with alternatives.
    /// </summary>
    class GeneratorSettingsIpps : GeneratorSettings
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the SchedulingWithAlternatives.ProblemHandlers.GeneratorSettingsIpps class.
        /// </summary>
        /// <param name="filePath">Path to the settings file.</param>
        public GeneratorSettingsIpps(string filePath) : base(filePath)
        {
        }
        #endregion
        
        #region Public properties

        /// <summary>
        /// Number of machine groups.
        /// </summary>
        public int NumberOfMachineGroups { get; protected set; }

        /// <summary>
        /// Number of machines pre group minimum.
        /// </summary>
        public int NumberOfMachinesPerGroupMin { get; protected set; }

        /// <summary>
        /// Number of machines pre group maximum.
        /// </summary>
        public int NumberOfMachinesPerGroupMax { get; protected set; }

        /// <summary>
        /// Machines' group type.
        /// </summary>
        public string MachineGroupType { get; protected set; }

        /// <summary>
        /// Number of operations.
        /// </summary>
        public int NumberOfOperations { get; protected set; }

        /// <summary>
        /// Number of part types.
        /// </summary>
        public int NumberOfPartTypes { get; protected set; }

        /// <summary>
        /// Number of operations per part type minimum.
        /// </summary>
        public int OperationsPerPartMin { get; protected set; }

        /// <summary>
        /// Number of operations per part type maximum.
        /// </summary>
        public int OperationsPerPartMax { get; protected set; }

        /// <summary>
        /// Number of routes per part type minimum.
        /// </summary>
        public int RoutesPerPartMin { get; protected set; }

        /// <summary>
        /// Number of routes per part type maximum.
        /// </summary>
        public int RoutesPerPartMax { get; protected set; }

        /// <summary>
        /// Number of products.
        /// </summary>
        public int NumberOfProducts { get; protected set; }

        /// <summary>
        /// Number of part types per product minimum.
        /// </summary>
        public int PartTypesPerProductMin { get; protected set; }

        /// <summary>
        /// Number of part types per product maximum.
        /// </summary>
        public int PartTypesPerProductMax { get; protected set; }
        
        /// <summary>
        /// Number of BOMs per product minimum.
        /// </summary>
        public int BOMsPerProductMin { get; protected set; }

        /// <summary>
        /// Number of BOMs per product maximum.
        /// </summary>
        public int BOMsPerProductMax { get; protected set; }

        /// <summary>
        /// Number of parts per BOM minimum.
        /// </summary>
        public int PartsPerBOMMin { get; protected set; }

        /// <summary>
        /// Number of parts per BOM maximum.
        /// </summary>
        public int PartsPerBOMMax { get; protected set; }

        /// <summary>
        /// Number of orders per product gathered from a settings file.
        /// </summary>
        public int[] NumberOfOrdersPerProduct { get; protected set; }

        #endregion

        #region Public Interface Methods

        /// <summary>
        /// Loads settings of the instance generator from external settings file.
        /// </summary>
        new public void LoadSettings()
        {
            // This method hides the base method with new rather than overriding it. A call through
            // a GeneratorSettings reference therefore loads only the base values. The base load
            // also runs the base checks, before any IPPS value is read.
            base.LoadSettings();
            // A second provider reads the same file for the IPPS keys.
            SettingsProvider settingsProvider = new SettingsProvider(this.filePath);

            try
            {
                this.NumberOfMachineGroups = settingsProvider.GetIntValueFromAppSettings("NumberOfMachineGroups");
                this.NumberOfMachinesPerGroupMin = settingsProvider.GetIntValueFromAppSettings("NumberOfMachinesPerGroupMin");
                this.NumberOfMachinesPerGroupMax = settingsProvider.GetIntValueFromAppSettings("NumberOfMachinesPerGroupMax");
                this.MachineGroupType = settingsProvider.GetStringValueFromAppSettings("MachineGroupType");
                this.NumberOfOperations = settingsProvider.GetIntValueFromAppSettings("NumberOfOperations");
                this.NumberOfPartTypes = settingsProvider.GetIntValueFromAppSettings("NumberOfPartTypes");
                this.OperationsPerPartMin = settingsProvider.GetIntValueFromAppSettings("OperationsPerPartMin");
                this.OperationsPerPartMax = settingsProvider.GetIntValueFromAppSettings("OperationsPerPartMax");
                this.RoutesPerPartMin = settingsProvider.GetIntValueFromAppSettings("RoutesPerPartMin");
                this.RoutesPerPartMax = settingsProvider.GetIntValueFromAppSettings("RoutesPerPartMax");
                this.NumberOfProducts = settingsProvider.GetIntValueFromAppSettings("NumberOfProducts");
                this.PartTypesPerProductMin = settingsProvider.GetIntValueFromAppSettings("PartTypesPerProductMin");
                this.PartTypesPerProductMax = settingsProvider.GetIntValueFromAppSettings("PartTypesPerProductMax");
                this.BOMsPerProductMin = settingsProvider.GetIntValueFromAppSettings("BOMsPerProductMin");
                this.BOMsPerProductMax = settingsProvider.GetIntValueFromAppSettings("BOMsPerProductMax");
                this.PartsPerBOMMin = settingsProvider.GetIntValueFromAppSettings("PartsPerBOMMin");
                this.PartsPerBOMMax = settingsProvider.GetIntValueFromAppSettings("PartsPerBOMMax");
                // The per-product order counts come as an integer array. Its length is checked
                // against NumberOfProducts later.
                this.NumberOfOrdersPerProduct = settingsProvider.GetIntArrayFromAppSettings("NumberOfOrdersPerProduct");
            }
            catch (FormatException)
            {
                // As in the base class, parse errors become an ApplicationException so the
                // controller shows only the message.
                throw new ApplicationException("Invalid content of the settings file!");
            }
            // This calls the CheckSettings of this class, which runs the base checks a second time
            // and then the IPPS checks.
            this.CheckSettings();
        }
        #endregion
            
        #region Protected methods

        /// <summary>
        /// Checkes the consistency of loaded settings.
        /// </summary>
        new protected void CheckSettings()
        {
            // The order decides which message is reported: positivity first, then min-max order,
            // then cross-setting constraints. The first failing check throws.
            base.CheckSettings();
            this.CheckPositiveNumbers();
            this.CheckMinMaxProperties();
            this.CheckOtherConstraints();
        }

        /// <summary>
        /// Checkes the consistency of settings only if values are positive numbers.
        /// </summary>
        protected void CheckPositiveNumbers()
        {
            // Every count and every bound here must be at least 1, so zero is rejected.
            // Per-product order counts are checked separately and may be zero.
            if (this.NumberOfMachineGroups <= 0)
            {
                throw new ApplicationException("Number of machine groups must be a positive integer!");
            }

            if (this.NumberOfMachinesPerGroupMin <= 0)
            {
                throw new ApplicationException("Minimal number of machines per group must be a positive integer!");
            }

            if (this.NumberOfMachinesPerGroupMax <= 0)
            {
                throw new ApplicationException("Maximal number of machines per group must be a positive integer!");
            }

            if (this.NumberOfOperations <= 0)
            {
                throw new ApplicationException("Number of operations must be a positive integer!");
            }

            if (this.NumberOfPartTypes <= 0)
            {
                throw new ApplicationException("Number of part types must be a positive integer!");
            }

            if (this.OperationsPerPartMin <= 0)
            {
                throw new ApplicationException("Minimal number of operations per part type must be a positive integer!");
            }

            if (this.OperationsPerPartMax <= 0)
            {
                throw new ApplicationException("Maximal number of operations per part type must be a positive integer!");
            }

            if (this.RoutesPerPartMin <= 0)
            {
                throw new ApplicationException("Minimal number of routes per part type must be a positive integer!");
            }

            if (this.RoutesPerPartMax <= 0)
            {
                throw new ApplicationException("Maximal number of routes per part type must be a positive integer!");
            }

            if (this.NumberOfProducts <= 0)
            {
                throw new ApplicationException("Number of products must be a positive integer!");
            }

            if (this.PartTypesPerProductMin <= 0)
            {
                throw new ApplicationException("Minimal number of part types per product must be a positive integer!");
            }

            if (this.PartTypesPerProductMax <= 0)
            {
                throw new ApplicationException("Maximal number of part types per product must be a positive integer!");
            }

            if (this.BOMsPerProductMin <= 0)
            {
                throw new ApplicationException("Minimal number of boms per product must be a positive integer!");
            }

            if (this.BOMsPerProductMax <= 0)
            {
                throw new ApplicationException("Maximal number of boms per product must be a positive integer!");
            }

            if (this.PartsPerBOMMin <= 0)
            {
                throw new ApplicationException("Minimal number of part types per bom must be a positive integer!");
            }

            if (this.PartsPerBOMMax <= 0)
            {
                throw new ApplicationException("Maximal number of part types per bom must be a positive integer!");
            }
        }

        /// <summary>
        /// Checkes the consistency of settings only if values define a range (min and max value).
        /// </summary>
        protected void CheckMinMaxProperties()
        {
            // Each range needs min <= max, and both bounds are already known to be positive. Equal
            // bounds, such as 2 and 2 machines per group, are accepted.
            if (this.NumberOfMachinesPerGroupMin > this.NumberOfMachinesPerGroupMax)
            {
                throw new ApplicationException("Minimal number of machines per group is higher than maximal number of machines per group!");
            }

            if (this.OperationsPerPartMin > this.OperationsPerPartMax)
            {
                throw new ApplicationException("Minimal number of operations per part type is higher than number operations per part type!");
            }

            if (this.RoutesPerPartMin > this.RoutesPerPartMax)
            {
                throw new ApplicationException("Minimal number of routes per part type is higher than maximal number of routes per part type!");
            }

            if (this.PartTypesPerProductMin > this.PartTypesPerProductMax)
            {
                throw new ApplicationException("Minimal number of part types per product is higher than maximal number of part types per product!");
            }

            if (this.BOMsPerProductMin > this.BOMsPerProductMax)
            {
                throw new ApplicationException("Minimal number of boms per product is higher than maximal number of boms per product!");
            }

            if (this.PartsPerBOMMin > this.PartsPerBOMMax)
            {
                throw new ApplicationException("Minimal number of part types per bom is higher than maximal number of part types per bom!");
            }
        }

        /// <summary>
        /// Checkes the consistency of settings which have other constraints.
        /// </summary>
        protected void CheckOtherConstraints()
        {
            // A product cannot require more part types than exist. With 10 part types, a range of
            // 3 to 12 fails the maximum check.
            if (this.PartTypesPerProductMin > this.NumberOfPartTypes)
            {
                throw new ApplicationException("Minimal number of part types per product is higher than number of part types!");
            }

            if (this.PartTypesPerProductMax > this.NumberOfPartTypes)
            {
                throw new ApplicationException("Maximal number of part types per product is higher than number of part types!");
            }

            // Enum.IsDefined matches names case-sensitively, so the value is upper-cased first.
            // "pm", "Rm" and "QM" are all accepted; anything other than PM, RM or QM throws.
            if (!Enum.IsDefined(typeof(AcceptedMachineGroupTypes), this.MachineGroupType.ToUpper()))
            {
                throw new ApplicationException("Machine group type '" + this.MachineGroupType + "' is not a valid type!");
            }
            
            // One order count is required per product, so 3 products need exactly 3 entries.
            if (this.NumberOfProducts != this.NumberOfOrdersPerProduct.Length)
            {
                throw new ApplicationException("Definition of the number of orders per product is not consistent with the number of products!");
            }

            foreach (int numberOfOrders in this.NumberOfOrdersPerProduct)
            {
                // Zero orders for a product is accepted; only negative counts throw.
                if (numberOfOrders < 0)
                {
                    throw new ApplicationException("Number of orders per product must be a positive integer!");
                }
            }
        }
        #endregion

        #region Enum
        /// <summary>
        /// An enumeration type indicating the machine groups which are considered for modelling.
        /// </summary>
        protected enum AcceptedMachineGroupTypes
        {
            /// <summary>
            /// Parallel machines.
            /// </summary>
            PM,
            /// <summary>
            /// Unrelated parallel machines.
            /// </summary>
            RM,
            /// <summary>
            /// Uniform parallel machines.
            /// </summary>
            QM
        }
        #endregion
    }
}
