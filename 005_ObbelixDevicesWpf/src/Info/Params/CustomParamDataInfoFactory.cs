/*
 * Builds a ParamDataInfo node through a subclass hook, then builds one ParamKindInfo for each
 * registered kind factory against that new node. Callers fill Group, Format, Unit, VisualInfo and
 * ParamKinds before building, and the subclass hands these to the node.
 */
using System.Collections.Generic;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Info.Params
{
    public abstract class CustomParamDataInfoFactory : ParamBaseInfoFactory
    {
        protected CustomParamDataInfoFactory()
        {
            ParamKinds = new List<ParamKindInfoFactory>();
        }

        protected abstract ParamDataInfo BuildDataInfo();

        /// <summary>
        /// Sealed, so every data factory keeps this order: each kind factory gets the finished data
        /// node as Parent before Build, because the ParamKindInfo constructor rejects a null
        /// parent.
        /// </summary>
        protected sealed override ParamBaseInfo BuildInternal()
        {
            ParamDataInfo data = BuildDataInfo();

            foreach (ParamKindInfoFactory factory in ParamKinds)
            {
                factory.Parent = data;
                factory.Build();
            }

            return data;
        }
        
        public ValueGroup Group
        {
            get;
            set;
        }
        
        public ValueFormat Format
        {
            get;
            set;
        }
        
        public ValueUnit Unit
        {
            get;
            set;
        }
        
        public ParamVisualInfo VisualInfo
        {
            get;
            set;
        }

        public IList<ParamKindInfoFactory> ParamKinds
        {
            get;
            private set;
        }
    }
}
