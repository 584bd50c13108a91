/*
 * Data parameter of the tree, holding the value group, format, unit and display settings it is
 * built with. It adds a path-style full name and a name-with-unit text.
 */
using System;
using System.Linq;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Arithmetics;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Info.Params
{
    public class ParamDataInfo : ParamBaseInfo
    {
        /// <summary>
        /// All four descriptors are required; id and name are checked by the base constructor
        /// before these checks run.
        /// </summary>
        internal ParamDataInfo(string id, string name, ValueGroup group, ValueFormat format, ValueUnit unit,
            ParamVisualInfo visualInfo)
            : base(id, name)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            else if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            else if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }
            else if (visualInfo == null)
            {
                throw new ArgumentNullException("visualInfo");
            }
            
            Unit = unit;
            Group = group;
            Format = format;
            VisualInfo = visualInfo;
        }

        public ValueGroup Group
        {
            get;
            private set;
        }
        
        public ValueFormat Format
        {
            get;
            private set;
        }

        public ValueUnit Unit
        {
            get;
            private set;
        }

        public ParamVisualInfo VisualInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Joins the names returned by TreeNodeHelper.GetParents with backslashes and puts a colon
        /// before the node's own name; for example, parents A then B and name T give "A\B:T", and a
        /// node without parents gives just T.
        /// </summary>
        public string FullName
        {
            get
            {
                string prefix = String.Join("\\", TreeNodeHelper.GetParents(this).Select(p => p.Name));
                
                if (prefix.Length > 0)
                {
                    prefix += ":";
                }
                
                return prefix + Name;
            }
        }

        /// <summary>
        /// Shows the name followed by the unit's text in square brackets.
        /// </summary>
        public sealed override string ToString()
        {
            return String.Format("{0} [{1}]", Name, Unit);
        }
    }
}
