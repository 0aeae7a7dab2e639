/*
 * Exposes an authorization flag and a read-only claim map, with change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace EltaZa.LaunchMonitor
{
    public interface IAuthorization : INotifyPropertyChanged
    {
        bool IsAuthorized { get;  }

        IReadOnlyDictionary<string, object> Claims { get;  }
    }
}
