using System.ComponentModel;

namespace Melrivex.Common
{
    /// <summary>
    /// Shared by the chart's COA items: changing EntityType makes each one re-read its AccountName
    /// for that entity type.
    /// </summary>
    public class NameSelector : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private EntityType _EntityType;
        public EntityType EntityType
        {
            get { return _EntityType; }
            set
            {
                if (_EntityType != value)
                {
                    _EntityType = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EntityType"));
                }
            }
        }
    }
}
