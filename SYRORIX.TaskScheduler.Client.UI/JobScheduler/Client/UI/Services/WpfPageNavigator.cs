/*
 * Passes navigation requests to whatever subscribes: NavigateTo raises Navigate or
 * NavigateWithParams with the target type, and with no subscriber the call does nothing.
 */
using System;
using System.Collections.Generic;

namespace SYRORIX.JobScheduler.Client.UI.Services
{
    public class WpfPageNavigator
    {
        public event Action<Type> Navigate;
        public event Action<Type, IDictionary<string,object>> NavigateWithParams;

        public void NavigateTo(Type type)
        {
            Navigate?.Invoke(type);
        }

        public void NavigateTo(Type type, IDictionary<string,object> parameters)
        {
            NavigateWithParams?.Invoke(type, parameters);
        }
    }
}
