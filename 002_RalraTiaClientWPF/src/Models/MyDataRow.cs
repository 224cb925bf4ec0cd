/*
 * Dynamic row backed by a column-name dictionary, so grids can bind to columns known only at run
 * time; dynamic member access and the string indexer share the same storage, and writes raise
 * PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;

namespace RalraTia.Client.WPF.Models
{
    public class MyDataRow : DynamicObject, INotifyPropertyChanged
    {
        private readonly IDictionary<string, object> data;

        public MyDataRow()
        {
            data = new Dictionary<string, object>();
        }

        /// <summary>
        /// Keeps the given dictionary itself, so changes through this row and through the source
        /// are visible to each other.
        /// </summary>
        public MyDataRow(IDictionary<string, object> source)
        {
            data = source;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return data.Keys;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // An unknown column yields null rather than a binder failure.
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }

        public object this[string columnName]
        {
            get
            {
                if (data.ContainsKey(columnName))
                {
                    return data[columnName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (!data.ContainsKey(columnName))
                {
                    data.Add(columnName, value);
                    OnPropertyChanged(columnName);
                }
                else
                {
                    // Compares as object references, so a new boxed value equal to the old one
                    // still counts as a change and raises the event.
                    if (data[columnName] != value)
                    {
                        data[columnName] = value;
                        OnPropertyChanged(columnName);
                    }
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
