using System;

namespace Obbelix.Helpers.Model
{
    /// <summary>
    /// Фабрика объектов из древовидного объекта имеющего GUID - идентификатор    
    /// </summary>
    public abstract class GuidTreeNodeFactory<T> : ObjectFactoryChilds<T> where T : IGuidTreeNode<T>
    {
        /// <summary>
        /// Идентификатор объекта в строковом виде
        /// </summary>  
        public string IdText { get => Id.ToString(); set => Id = new Guid(value); }

        /// <summary>
        /// Идентификатор объекта
        /// </summary>  
        public Guid Id { get; set; }
    }
}
