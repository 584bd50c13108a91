/*
 * Finds the parameter kinds that every given provider offers.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Wpf.Info.Params;

namespace Obbelix.Devices.Wpf.Tasks
{
    public static class ParamProviderHelper
    {
        /// <summary>
        /// Counts each kind across all providers' sets, using ParamKindInfo equality (same value
        /// kind and same parent), and keeps the kinds whose count equals the number of providers.
        /// For example, with three providers a kind seen three times is returned and one seen twice
        /// is not. An empty array yields nothing.
        /// </summary>
        public static IEnumerable<ParamKindInfo> FindSameParams(IParamProvider[] providers)
        {
            Dictionary<ParamKindInfo, int> paramSet = new Dictionary<ParamKindInfo, int>();
            
            foreach (ParamKindInfo param in providers.SelectMany(pr => pr.ParamSet))
            {
                if (paramSet.ContainsKey(param))
                {
                    paramSet[param]++;
                }
                else
                {
                    paramSet.Add(param, 1);
                }
            }

            return paramSet.Where(pair => pair.Value == providers.Length).Select(pair => pair.Key);
        }
    }
}
