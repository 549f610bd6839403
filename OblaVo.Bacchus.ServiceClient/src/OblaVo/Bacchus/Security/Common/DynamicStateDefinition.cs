using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace OblaVo.Bacchus.Security.Common
{
    /// <summary>
    /// A set of match conditions on an object's properties: a dynamic role's definition, or a
    /// conditional rule that grants AppliedToSecurableCommand. Its text form is the definition as
    /// XmlSerializer writes it.
    /// </summary>
    [Serializable]
    public class DynamicStateDefinition
    {
        public DynamicStateDefinition()
        {
        }

        /// <summary>
        /// Reads a definition from its text, as XmlSerializer writes it.
        /// </summary>
        public DynamicStateDefinition(string serialized)
        {
            DynamicStateDefinition def;
            using (StringReader reader = new StringReader(serialized))
                def = (DynamicStateDefinition)new XmlSerializer(typeof(DynamicStateDefinition)).Deserialize(reader);

            ID = def.ID;
            MatchConditions = def.MatchConditions;
            OrOperator = def.OrOperator;
            AppliedToSecurableCommand = def.AppliedToSecurableCommand;
        }

        /// <summary>
        /// The dynamic role's ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// True: any condition that matches matches the definition; false: all must match.
        /// </summary>
        public bool OrOperator { get; set; }

        /// <summary>
        /// The command that a conditional rule grants when it matches.
        /// </summary>
        public SecurableCommandID AppliedToSecurableCommand { get; set; }

        public List<MatchCondition> MatchConditions { get; set; }

        /// <summary>
        /// One test of an object's property: against the user's ID, under the user's department,
        /// under a node of a hierarchy, or against MatchValue as ValueType ("string", "int",
        /// "bool").
        /// </summary>
        [Serializable]
        public class MatchCondition
        {
            public string PropertyName { get; set; }
            public bool MatchUserID { get; set; }
            public bool MatchDepartmentID { get; set; }
            public bool MatchHierarchicalField { get; set; }
            public string HierarchicalFieldSourceTable { get; set; }
            public bool UseFullPath { get; set; }
            public string MatchValue { get; set; }
            public string ValueType { get; set; }
            public CompareMethod Operator { get; set; }
        }
    }
}
