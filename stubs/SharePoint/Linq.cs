// Stand-in for SharePoint's LINQ provider (Microsoft.SharePoint.Linq): a DataContext whose lists are read
// from the XML data file named by the appSettings value "SharePoint.ListData" (relative to the
// application's folder), as <Lists><List Name="..."><Item Column="value" .../></List></Lists>; each
// item's attributes fill the entity properties whose ColumnAttribute names them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Linq
{
    public enum EntityState
    {
        Unchanged,
        ToBeInserted,
        ToBeUpdated,
        ToBeDeleted,
        Deleted,
        ToBeRecycled,
        Recycled
    }

    public interface ITrackEntityState
    {
        EntityState EntityState { get; set; }
    }

    public interface ITrackOriginalValues
    {
        IDictionary<string, object> OriginalValues { get; }
    }

    public class DataContext : IDisposable
    {
        public DataContext(string requestUrl)
        {
            Web = requestUrl;
        }

        public string Web { get; private set; }

        public virtual EntityList<T> GetList<T>(string listName)
        {
            // Each call reloads the XML file and builds fresh entities, whereas SharePoint's
            // GetList reads the named list from the site whose URL the DataContext was given.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SharePoint.ListData"]);
            XElement list = XDocument.Load(file).Root.Elements("List").FirstOrDefault(l => (string)l.Attribute("Name") == listName);
            if (list == null)
            {
                throw new ArgumentException(string.Format("List '{0}' does not exist at site with URL '{1}'.", listName, Web));
            }

            List<T> items = new List<T>();
            foreach (XElement element in list.Elements("Item"))
            {
                T item = Activator.CreateInstance<T>();
                foreach (PropertyInfo property in typeof(T).GetProperties())
                {
                    ColumnAttribute column = (ColumnAttribute)Attribute.GetCustomAttribute(property, typeof(ColumnAttribute));
                    XAttribute value = column == null ? null : element.Attribute(column.Name);
                    if (value != null)
                    {
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(item, Convert.ChangeType(value.Value, type, System.Globalization.CultureInfo.InvariantCulture), null);
                    }
                }
                items.Add(item);
            }
            return new EntityList<T>(items);
        }

        /// <summary>
        /// Does nothing in this stub, whereas SharePoint's DataContext.Dispose releases the site
        /// objects it opened.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Queries here run as LINQ to Objects over items already loaded, whereas SharePoint's
    /// EntityList turns them into CAML queries on the list.
    /// </summary>
    public sealed class EntityList<T> : IOrderedQueryable<T>
    {
        private readonly IQueryable<T> _items;

        internal EntityList(IEnumerable<T> items)
        {
            _items = items.AsQueryable();
        }

        public Type ElementType
        {
            get { return _items.ElementType; }
        }

        public Expression Expression
        {
            get { return _items.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return _items.Provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ListAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DerivedEntityClassAttribute : Attribute
    {
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentTypeAttribute : Attribute
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public string Storage { get; set; }
        public bool ReadOnly { get; set; }
        public string FieldType { get; set; }
        public bool IsLookupValue { get; set; }
        public bool Required { get; set; }
    }
}
