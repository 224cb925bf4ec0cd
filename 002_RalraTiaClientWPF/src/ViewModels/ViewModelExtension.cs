/*
 * Lets view models raise PropertyChanged from a lambda such as b => b.Title. The property name is
 * read from the expression tree, so the name follows renames.
 */
using System;
using System.Linq.Expressions;

namespace RalraTia.Client.WPF.ViewModels
{
    public static class ViewModelExtension
    {
        public static void OnPropertyChanged<T, TProperty>(this T observableBase, Expression<Func<T, TProperty>> expression)
            where T : ViewModelBase
        {
            observableBase.OnPropertyChanged(observableBase.GetPropertyName(expression));
        }

        public static string GetPropertyName<T, TProperty>(this T owner, Expression<Func<T, TProperty>> expression)
        {
            // For b => b.Title, the lambda body is itself the member access.
            var memberExpression = expression.Body as MemberExpression;
            if (memberExpression == null)
            {
                // dirty: should not be used to access value types 
                var unaryExpression = expression.Body as UnaryExpression;
                if (unaryExpression == null)
                    throw new NotImplementedException();

                memberExpression = unaryExpression.Operand as MemberExpression;
                if (memberExpression == null)
                    throw new NotImplementedException();
            }

            // Only the last member is returned: b => b.A.B yields "B".
            return memberExpression.Member.Name;
        }
    }
}
