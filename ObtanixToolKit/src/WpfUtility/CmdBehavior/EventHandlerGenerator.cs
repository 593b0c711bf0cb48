using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Obtanix.ToolKit.WpfUtility.CmdBehavior
{
    public static class EventHandlerGenerator
    {
        /// <summary>
        /// Creates an anonymous delegate bridge that supports passing additional parameters
        /// to the default event signature
        /// </summary>
        /// <param name="eventHandlerType">Target event handler type. Delegate exposed by event you are wiring up to</param>
        /// <param name="methodToInvoke">Method on the instance you want to invoke</param>
        /// <param name="methodInvoker">
        /// The object instance on which to execute the method. If this is null a non-instance method
        /// is assumed. This method can be static (Use type as instance then), but it can also be
        /// non-static (use instance as delegate)
        ///
        /// If you create delegate on non-static method the methodInvoker must be of the target object type.
        /// If you use an existing delegate for the methodInvoker object types must match.
        /// If you create delegate on a static method the methodInvoker can be an object instance
        /// or it can be a Type (typeof(XYZ))
        /// </param>
        /// <returns></returns>
        public static Delegate CreateDelegate(Type eventHandlerType,
                                               MethodInfo methodToInvoke,
                                               object methodInvoker)
        {
            // The delegate's signature is taken from its Invoke method, so this works for any
            // event handler type.
            MethodInfo mi = eventHandlerType.GetMethod("Invoke");

            // The bridge always returns void, so only delegates that return nothing can be
            // bridged.
            if (mi.ReturnParameter.ParameterType != typeof(void))
                throw new ApplicationException("Delegate has a return type. This only supprts event handlers that are void");

            ParameterInfo[] delegateParameters = mi.GetParameters();

            // Slot 0 is the invoker type, so CreateDelegate can close the method over
            // methodInvoker. The event's own parameters follow. For EventHandler this gives
            // [invoker type, object, EventArgs].
            Type[] arguments = new Type[delegateParameters.Length + 1];
            arguments[0] = methodInvoker == null ? typeof(object) : methodInvoker.GetType();
            for (int lnI = 0; lnI < delegateParameters.Length; lnI++)
                arguments[lnI + 1] = delegateParameters[lnI].ParameterType;

            // *** Create the dynamic method
            DynamicMethod dm = new DynamicMethod("", null, arguments, typeof(EventHandlerGenerator));
            ILGenerator ilgen = dm.GetILGenerator();

            // Create and populate array of repeater parameters
            LocalBuilder objectArray;
            objectArray = ilgen.DeclareLocal(typeof(object[]));   // object[] locale variables
            // The array has one element per event parameter plus one; slot 0 is not filled below
            // and stays null.
            ilgen.Emit(OpCodes.Ldc_I4, delegateParameters.Length + 1); // Push array size
            ilgen.Emit(OpCodes.Newarr, typeof(object)); // Create Array
            ilgen.Emit(OpCodes.Stloc, objectArray);     // Store array (empty)

            // *** Load array and populate it with arguments
            for (int lnI = 1; lnI < delegateParameters.Length + 1; lnI++)
            {
                ilgen.Emit(OpCodes.Ldloc, objectArray);
                ilgen.Emit(OpCodes.Ldc_I4, lnI);
                // Argument indexes start at 1 because argument 0 is the bound invoker, not an
                // event argument.
                ilgen.Emit(OpCodes.Ldarg, lnI);  // Push Value onto stack
                ilgen.Emit(OpCodes.Stelem_Ref);  // Store in array
            }

            // Load the array back onto the stack and call the repeater method
            ilgen.Emit(OpCodes.Ldloc, objectArray);
            ilgen.Emit(OpCodes.Ldarg_0);   // load 'this' reference to use for call
            ilgen.EmitCall(OpCodes.Call, methodToInvoke, null);
            // The result of methodToInvoke is dropped here so that the bridge itself returns void.
            ilgen.Emit(OpCodes.Pop);       // we're done with an empty stack so discard result
            ilgen.Emit(OpCodes.Ret);       // exit the function

            // *** return the this dynamic dynamic method
            return dm.CreateDelegate(eventHandlerType, methodInvoker);
        }
    }
}
