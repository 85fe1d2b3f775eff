/*
 * Returns a member's name from a lambda such as () => obj.Prop. The lambda's body must be a member
 * access.
 */
using System;
using System.Linq.Expressions;
using UnityEngine;

public static class ReflectionHelper
{
    public static string GetPropertyName<t>(Expression<Func<t>> PropertyExp)
    {
        var memberExp = PropertyExp.Body as MemberExpression;
        return memberExp.Member.Name;
    }
}
