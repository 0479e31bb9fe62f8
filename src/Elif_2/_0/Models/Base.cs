/*
 * Serializable base data shared by models: an operation command, audit and lock fields, and
 * paging, filter, sort and column request fields, plus a variant that raises property-change
 * notifications.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Elif_2._0.Models
{
    [Serializable]
    public class ModelExtra
    {
        /// <summary>
        /// New models start as insert commands.
        /// </summary>
        string _cmd = "insert";
        public string cmd
        {
            get { return _cmd; }// insert, delete, update
            set { _cmd = value; }
        }
        public bool __confirm { get; set; }
        /// <summary>
        /// New models start active.
        /// </summary>
        public bool? is_active { get; set; } = true;
        public DateTime? row_insert_date_time { get; set; }
        public long? last_update_user_id { get; set; }
        public bool? is_locked { get; set; }
        /// <summary>
        /// Read-only mirror of is_locked, left out of JSON so the value is not written twice.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool? v_is_locked { get { return this.is_locked; } }
        public DateTime? row_last_update_date_time { get; set; }
        public long? insert_user_id { get; set; }
        public long? insert_app_origin_id { get; set; }
        public long? last_update_app_origin_id { get; set; }
        public int? page { get; set; }
        public int? split_page { get; set; }
        public string vfilter { get; set; }
        public string vsort { get; set; }
        public string vcols { get; set; }
    }
    public class BaseModelPropertyChanged : ModelExtra, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The default empty name signals, by the INotifyPropertyChanged convention, that all
        /// properties changed.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    public class TableVisibility : ModelExtra
    {
        public long? table_id { get; set; }
        public string table_name { get; set; }
        public int? number_of_column { get; set; }
        public string description { get; set; }
    }

}
