using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// A row of named cells that WPF binds to by member name (Path=Value) or by index
    /// (Path=[Displayed Text]); each change is announced to the bindings.
    /// </summary>
    class BindableDynamicDictionary : DynamicObject, INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> cells = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A missing member reads as null.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object value;
                return this.cells.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                this.cells[name] = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                    // Binding.IndexerName, which refreshes the bindings by index.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
                }
            }
        }

        public bool ContainsKey(string name)
        {
            return this.cells.ContainsKey(name);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return this.cells.Keys;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }
    }
}
