/*
 * Adapts ICommand to two settable delegates, so a view model can supply the action and its enable
 * check without writing a class for each command.
 */
using System.Windows.Input;

namespace PrivaLor.Common
{
    /// <summary>
    /// 自定义实现命令基类
    /// </summary>
    public class CommandBase : ICommand
    {
        public event System.EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // With no DoCanExecute assigned, the command reports false; Execute likewise does
            // nothing while DoExecute is unset.
            return DoCanExecute?.Invoke(parameter)==true;
        }

        public void Execute(object parameter)
        {
            DoExecute?.Invoke(parameter);
        }

        /// <summary>
        /// 事件等同于属性的Get方法
        /// </summary>
        public System.Action<object> DoExecute { get; set; }
        /// <summary>
        /// 事件等同于属性的set 方法
        /// </summary>
        public System.Func<object,bool> DoCanExecute { get; set; }

    }
}
