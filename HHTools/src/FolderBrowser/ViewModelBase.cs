/*
 * Gives view models INotifyPropertyChanged support, raised either by property name or by a lambda
 * naming the property.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace HHTools.FolderBrowser
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propName)
        {
            // When no handler is subscribed, nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Takes the member name from a lambda such as () =&gt; SelectedFolder. Any body that is
        /// not a member access raises nothing.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression.Body.NodeType == ExpressionType.MemberAccess)
            {
                var body = propertyExpression.Body as MemberExpression;
                var propName = body.Member.Name;
                OnPropertyChanged(propName);
            }
        }
    }
}
