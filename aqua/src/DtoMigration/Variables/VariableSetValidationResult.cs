using System;

namespace aqua.DtoMigration.Variables
{
    /// <summary>
    /// Result of checking a variable set of the former variable model.
    /// </summary>
    [Serializable]
    public enum VariableSetValidationResult
    {
        Valid = 0,
        /// <summary>The set has no value sets or no variables: nothing to migrate.</summary>
        NoVariableSets = 1,
        /// <summary>The set cannot be migrated.</summary>
        Broken = 2,
    }
}
