// Stand-in for the Xamarin Community Toolkit's AsyncCommand<T> (Xamarin.CommunityToolkit.ObjectModel):
// a command that runs a Task-returning method with the command's parameter.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// A command whose work is a Task.
    /// </summary>
    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);
    }

    /// <summary>
    /// Runs execute with the parameter, as a T, each time the command is executed.
    /// </summary>
    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        readonly Func<T, Task> execute;

        public AsyncCommand(Func<T, Task> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// Never raised: the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public Task ExecuteAsync(T parameter)
        {
            return execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        async void ICommand.Execute(object parameter)
        {
            await ExecuteAsync((T)parameter);
        }
    }
}
