/*
 * Holds a parameter's Id, Name and text Value in settable properties with a parameterless
 * constructor.
 */
using System;

namespace Obbelix.Devices.Wpf.View.Config.Models
{
    internal sealed class FileStoredParameterModel
    {
        public FileStoredParameterModel()
        {
        }

        public Guid Id { get; set; }
        public String Name { get; set; }
        public String Value { get; set; }
    }
}
