/*
 * Finds the concrete factory that matches a device by walking the info tree and asking the nodes
 * that implement IIdentifyDeviceInfo. Each answer is a feedback object: a success (carrying a
 * factory or a property value), a request to resolve another property first, or null for no match.
 * IdentifyDevice starts at the topmost identifying ancestor of the device's current factory. It
 * resolves requested properties recursively into a copied scope and searches class nodes
 * depth-first until one reports success. It then returns a new storage for that factory holding
 * the resolved values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Wpf.Model;

#nullable enable

namespace Obbelix.Devices.Wpf.Info
{
    public abstract class IdentifyDeviceFeedback
    {
        protected internal IdentifyDeviceFeedback() { }
    }

    public sealed class PropertyIdentifyDeviceFeedback : IdentifyDeviceFeedback
    {
        internal PropertyIdentifyDeviceFeedback(PropertyDeviceInfo property)
        {
            if (property is null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            Property = property;
        }

        public PropertyDeviceInfo Property { get; private set; }
    }

    public sealed class SuccessIdentifyDeviceFeedback : IdentifyDeviceFeedback
    {
        internal SuccessIdentifyDeviceFeedback(FactoryDeviceInfo factory)
        {
            if (factory is null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            Factory = factory;
        }

        public FactoryDeviceInfo Factory { get; private set; }
    }

    public abstract class IdentifyPropertyFeedback
    {
        protected internal IdentifyPropertyFeedback() { }
    }

    public sealed class PropertyIdentifyPropertyFeedback : IdentifyPropertyFeedback
    {
        internal PropertyIdentifyPropertyFeedback(PropertyDeviceInfo property)
        {
            if (property is null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            Property = property;
        }

        public PropertyDeviceInfo Property { get; private set; }
    }

    public sealed class SuccessIdentifyPropertyFeedback : IdentifyPropertyFeedback
    {
        internal SuccessIdentifyPropertyFeedback(object value)
        {
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            Value = value;
        }

        public object Value { get; private set; }
    }

    /// <summary>
    /// Callers interpret the results as follows: null means no match or no value. A property
    /// feedback asks for that property to be resolved into propertyScope first, after which the
    /// same call is repeated. A success feedback ends the query.
    /// </summary>
    public interface IIdentifyDeviceInfo
    {
        IdentifyDeviceFeedback? IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope);
        IdentifyPropertyFeedback? IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property);
    }

    public static class IdentifyDeviceInfoHelper
    {
        /// <summary>
        /// Yields this node and then each ancestor that implements IIdentifyDeviceInfo, nearest
        /// first, so LastOrDefault gives the topmost one.
        /// </summary>
        private static IEnumerable<ClassDeviceInfo> GetAllIdentify(this ClassDeviceInfo infoNode)
        {
            while(infoNode != null)
            {
                if (infoNode is IIdentifyDeviceInfo)
                {
                    yield return infoNode;
                }
                infoNode = infoNode.Parent;
            } 
        }

        /// <summary>
        /// True when the factory itself or any ancestor can take part in identification.
        /// </summary>
        public static bool IsCanIdentifyDevice(this FactoryDeviceInfo factory) => factory.GetAllIdentify().Any();

        public static PropertyDeviceInfoStorage? IdentifyDevice(BaseDeviceModel context)
        {
            // Starting from the topmost identifying ancestor lets the search reach sibling
            // branches of the current factory, not just its own subtree.
            var root = context.Storage.Factory.GetAllIdentify().LastOrDefault();
            if(root == null)
            {
                return null;
            }

            // A property that failed once is remembered and refused at once afterwards, so it is
            // not asked again during this run.
            var failedProperties = new List<PropertyDeviceInfo>();
            // The storage is flushed before it is copied. All resolved values go into the copy, so
            // context.Storage itself is not changed by identification.
            context.FlushStorage();
            var scope = context.Storage.DuplicateScope();

            bool goProperty(PropertyDeviceInfo prop)
            {
                if (failedProperties.Contains(prop))
                {
                    return false;
                }

                IdentifyPropertyFeedback? tmp;
                while (true)
                {
                    // The property's parent class node must implement IIdentifyDeviceInfo, or this
                    // cast throws.
                    tmp = ((IIdentifyDeviceInfo)prop.Parent).IdentifyProperty(context, scope, prop);
                    if(tmp == null)
                    {
                        failedProperties.Add(prop);
                        return false;
                    }

                    if (tmp is PropertyIdentifyPropertyFeedback pif)
                    {
                        // A nested request is resolved first, and then the same property is asked
                        // again. For example, P asks for Q, Q gets a value in scope, and P is
                        // asked again and can now read Q.
                        if (goProperty(pif.Property))
                        {
                            continue; // повторяем поиск имеющий нужного свойства
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;
                }

                // Any other non-null feedback type is treated as an error and throws.
                if (tmp is SuccessIdentifyPropertyFeedback sif)
                {
                    // The scope setter drops values equal to the property's default, so such a
                    // value ends up stored as absent.
                    scope[prop] = sif.Value;
                    return true;
                }

                throw new InvalidOperationException("unknown property feedback");
            }

            // Returns the first factory found depth-first. A node is asked before its class
            // children, which are tried in order. A node that answers null, or whose requested
            // property fails, is not a match, but its children are still searched.
            FactoryDeviceInfo? goNode(ClassDeviceInfo node)
            {
                if(node is IIdentifyDeviceInfo ident)
                {
                    var identified = true;
                    IdentifyDeviceFeedback? tmp;
                    while (true)
                    {
                        tmp = ident.IdentifyDevice(context, scope);
                        if (tmp == null)
                        {
                            identified = false;
                            break;
                        }

                        if (tmp is PropertyIdentifyDeviceFeedback pif)
                        {
                            if (goProperty(pif.Property))
                            {
                                continue; // повторяем поиск имеющий нужного свойства
                            }
                            else
                            {
                                identified = false;
                                break;
                            }
                        }
                        break;
                    }

                    if (identified)
                    {
                        // The success feedback carries whichever factory the node reports, which
                        // need not be the node itself.
                        if (tmp is SuccessIdentifyDeviceFeedback sif)
                        {
                            return sif.Factory;
                        }

                        throw new InvalidOperationException("unknown device feedback");
                    }
                }

                // Property children are skipped, since only class nodes can identify.
                foreach(var child in node.Childs.OfType<ClassDeviceInfo>())
                {
                    var tmp = goNode(child);
                    if(tmp != null)
                    {
                        return tmp;
                    }
                }
                return null;
            }

            var factory = goNode(root);
            if (factory == null)
            {
                // The warning is set only when State compares at or below Progress. Higher states
                // are left untouched.
                if(context.State <= DataStateEnum.Progress)
                {
                    context.DoWarningState("Неизвестное устройство");
                }

                return null;
            }

            // The new storage keeps only those scope values that belong to the found factory's
            // AllProperties.
            return new PropertyDeviceInfoStorage(factory, scope);
        }
    }
}
