using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using System;

namespace LorsaRix.MelveRio
{
  /// <summary>
  /// Custom type of observable object, which extends INotifyPropertyChanged with the ability to
  /// set properties directlly, to check for equality and execute custom code when the property
  /// changes
  /// </summary>
  public class ViewModelBase : ObservableObject
  {
    #region Commands
    private readonly Dictionary<string, RelayCommandBase> commands = new Dictionary<string, RelayCommandBase>();
    #endregion Commands
    #region Set

    protected bool Set<T>(T value, RelayCommandBase cmd, EqualityChecker<T> equalityChecker = null, [CallerMemberName] string propertyName = null)
    {
      return Set(value, new[] { cmd }, equalityChecker, propertyName);
    }

    protected bool Set<T>(T value, RelayCommandBase cmd1, RelayCommandBase cmd2, RelayCommandBase cmd3 = null, RelayCommandBase cmd4 = null, [CallerMemberName] string propertyName = null)
    {
      return Set(value, new[] { cmd1, cmd2, cmd3, cmd4 }.Where(x => x != null), null, propertyName);
    }

    protected bool Set<T>(T value, IEnumerable<RelayCommandBase> cmds, EqualityChecker<T> equalityChecker = null, [CallerMemberName] string propertyName = null)
    {
      bool result = base.Set(value, equalityChecker, propertyName);
      if (result)
        foreach(RelayCommandBase cmd in cmds)
          cmd.RaiseCanExecuteChanged();
      return result;
    }

    /// <summary>
    /// Set property value with INotifyPropertyChanged support (required to databind
    /// with UI elements)
    /// </summary>
    /// <typeparam name="T">Type of property being set</typeparam>
    /// <param name="storage">Backing field that stores the property value</param>
    /// <param name="value">New property value, to set</param>
    /// <param name="cmd">Command whose CanExecute is re-evaluated when the property changes</param>
    /// <param name="equalityChecker">(optional) Used to determine equality between old and new value. The 
    /// binding is notified when two values are not equal</param>
    /// <param name="propertyName">Name of property, automatically provided by C# compiler</param>
    /// <returns>True if property has changed, false if the old and the new value are equal</returns>
    protected bool Set<T>(ref T storage, T value, RelayCommandBase cmd, EqualityChecker<T> equalityChecker = null, [CallerMemberName] string propertyName = null)
    {
      return Set(ref storage, value, new[] { cmd }, equalityChecker, propertyName);
    }

    protected bool Set<T>(ref T storage, T value, IEnumerable<RelayCommandBase> cmds, EqualityChecker<T> equalityChecker = null, [CallerMemberName] string propertyName = null)
    {
      bool result = base.Set(ref storage, value, equalityChecker, propertyName);
      if (result)
        foreach (RelayCommandBase cmd in cmds)
          cmd.RaiseCanExecuteChanged();
      return result;
    }
    #endregion Set

    #region Commands

    protected RelayCommand Get(Action execute, Func<bool> canExecute = null, [CallerMemberName] string commandName = null)
    {
      RelayCommandBase value;
      if (commands.TryGetValue(commandName, out value))
      {
        return (RelayCommand)value;
      }

      var cmd = new RelayCommand(execute, canExecute);
      commands.Add(commandName, cmd);

      return cmd;
    }


    protected RelayCommand<T> Get<T>(Action<T> execute, Func<bool> canExecute = null, [CallerMemberName] string commandName = null)
    {
      RelayCommandBase value;
      if (commands.TryGetValue(commandName, out value))
      {
        return (RelayCommand<T>) value;
      }

      var cmd = new RelayCommand<T>(execute, canExecute);
      commands.Add(commandName, cmd);

      return cmd;
    }
    #endregion Commands
  }
}
