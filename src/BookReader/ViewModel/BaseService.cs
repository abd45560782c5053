/*
 * Base for view models: RaisePropertyChanged notifies bindings, and when it is called from a
 * property setter, CallerMemberName fills in that property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BookReader.ViewModel
{
    /// <summary>
    /// 视图模型的基类，通知属性变化
    /// </summary>
    public class BaseService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
