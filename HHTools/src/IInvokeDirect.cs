/*
 * Calls a reflected method on an instance and returns its result.
 */
using System;
using System.Reflection;

namespace HHTools
{
    public interface IInvokeDirect
    {
        Object DoInvoke(Object instance, Object[] parameters, MethodInfo method);
    }
}
