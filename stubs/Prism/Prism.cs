// Stand-in for Prism (Prism.Mvvm, Prism.Commands, Prism.Events and Prism.Unity), which no registry
// here serves: only the members the filter-wheel plugin calls, written from its calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Prism.Events;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base of the bindable models: raises PropertyChanged when a property changes.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged, unless the value is already there.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Prism.Commands
{
    /// <summary>
    /// An ICommand whose execute and can-execute are delegates.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Tells the bound controls to ask CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        protected abstract void OnExecute(object parameter);
        protected abstract bool OnCanExecute(object parameter);

        void ICommand.Execute(object parameter)
        {
            OnExecute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return OnCanExecute(parameter);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public void Execute()
        {
            _executeMethod();
        }

        public bool CanExecute()
        {
            return _canExecuteMethod == null || _canExecuteMethod();
        }

        protected override void OnExecute(object parameter)
        {
            Execute();
        }

        protected override bool OnCanExecute(object parameter)
        {
            return CanExecute();
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        protected override void OnExecute(object parameter)
        {
            Execute((T)parameter);
        }

        protected override bool OnCanExecute(object parameter)
        {
            return CanExecute((T)parameter);
        }
    }
}

namespace Prism.Events
{
    public abstract class EventBase
    {
    }

    /// <summary>
    /// An event that hands each published payload to every subscriber, on the publisher's thread.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }

    /// <summary>
    /// Holds one event of each type, so publishers and subscribers of a type meet.
    /// </summary>
    public class EventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}

namespace Prism.Unity
{
    /// <summary>
    /// Run() creates the container, registers it and one shared EventAggregator, and points the
    /// service locator at it.
    /// </summary>
    public class UnityBootstrapper
    {
        public void Run()
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterInstance(container);
            container.RegisterInstance(new EventAggregator());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
        }
    }

    /// <summary>
    /// Lets the service locator hand out what the container holds.
    /// </summary>
    public class UnityServiceLocatorAdapter : IServiceLocator
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            _container = container;
        }

        public TService GetInstance<TService>()
        {
            return (TService)_container.Resolve(typeof(TService));
        }
    }
}
