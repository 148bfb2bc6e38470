using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace CyneBex.Kernel.Appdomain.DynamicProxy
{
	/// <summary>
	/// Generates proxy types with Reflection.Emit. A proxy derives from MarshalByRefObject, takes an
	/// IDynamicProxyInvocationHandler in its constructor and implements the interfaces of the given
	/// type; each interface method hands its MethodInfo and arguments to the handler.
	/// </summary>
	public class DynamicProxyFactoryMx : ISingletonMx<DynamicProxyFactoryMx>
	{
		private ModuleBuilder m_ModuleBuilder = null;

		/// <summary>
		/// Proxy types by the type they were made for, so each type is generated only once.
		/// </summary>
		private Dictionary<Type, Type> m_ProxyTypes = new Dictionary<Type, Type>();

		public DynamicProxyFactoryMx()
		{
			AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
				new AssemblyName("CyneBex.DynamicProxies"), AssemblyBuilderAccess.Run);
			m_ModuleBuilder = assemblyBuilder.DefineDynamicModule("CyneBex.DynamicProxies");
		}

		/// <summary>
		/// Returns the proxy type for an interface, or for a class the proxy type of all its
		/// interfaces that are visible outside their assembly.
		/// </summary>
		public Type CreateDynamicProxy(Type type)
		{
			lock (m_ProxyTypes)
			{
				Type proxyType;
				if (!m_ProxyTypes.TryGetValue(type, out proxyType))
				{
					proxyType = GenerateProxyType(type);
					m_ProxyTypes.Add(type, proxyType);
				}
				return proxyType;
			}
		}

		private Type GenerateProxyType(Type type)
		{
			List<Type> interfaces = new List<Type>();
			if (type.IsInterface) interfaces.Add(type);
			foreach (Type interfaceType in type.GetInterfaces())
				if (type.IsInterface || interfaceType.IsVisible) interfaces.Add(interfaceType);

			TypeBuilder typeBuilder = m_ModuleBuilder.DefineType(
				"CyneBex.DynamicProxies." + type.FullName + "Proxy" + m_ProxyTypes.Count,
				TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Sealed,
				typeof(MarshalByRefObject), interfaces.ToArray());

			FieldBuilder handlerField = typeBuilder.DefineField("m_Handler",
				typeof(IDynamicProxyInvocationHandler), FieldAttributes.Private);

			ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.Public,
				CallingConventions.Standard, new Type[] { typeof(IDynamicProxyInvocationHandler) });
			ILGenerator il = constructorBuilder.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, typeof(MarshalByRefObject).GetConstructor(
				BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null));
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Stfld, handlerField);
			il.Emit(OpCodes.Ret);

			// A method that two interfaces declare alike is public once; the others are explicit.
			List<string> definedSignatures = new List<string>();
			foreach (Type interfaceType in interfaces)
			{
				MetaDataFactory.Add(interfaceType);
				foreach (MethodInfo method in interfaceType.GetMethods())
				{
					bool isPublic = !definedSignatures.Contains(method.ToString());
					definedSignatures.Add(method.ToString());
					DefineProxyMethod(typeBuilder, handlerField, interfaceType, method, isPublic);
				}
			}

			return typeBuilder.CreateType();
		}

		private void DefineProxyMethod(TypeBuilder typeBuilder, FieldBuilder handlerField, Type interfaceType, MethodInfo method, bool isPublic)
		{
			ParameterInfo[] parameters = method.GetParameters();
			Type[] parameterTypes = new Type[parameters.Length];
			for (int i = 0; i < parameters.Length; i++) parameterTypes[i] = parameters[i].ParameterType;

			MethodAttributes attributes = MethodAttributes.Virtual | MethodAttributes.Final
				| MethodAttributes.HideBySig | MethodAttributes.NewSlot;
			attributes |= isPublic ? MethodAttributes.Public : MethodAttributes.Private;
			MethodBuilder methodBuilder = typeBuilder.DefineMethod(
				isPublic ? method.Name : interfaceType.FullName + "." + method.Name,
				attributes, method.ReturnType, parameterTypes);

			ILGenerator il = methodBuilder.GetILGenerator();
			// handler.Invoke(this, MetaDataFactory.GetMethod(interface, signature), arguments)
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, handlerField);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldstr, interfaceType.FullName);
			il.Emit(OpCodes.Ldstr, method.ToString());
			il.Emit(OpCodes.Call, typeof(MetaDataFactory).GetMethod("GetMethod"));
			il.Emit(OpCodes.Ldc_I4, parameters.Length);
			il.Emit(OpCodes.Newarr, typeof(object));
			for (int i = 0; i < parameters.Length; i++)
			{
				il.Emit(OpCodes.Dup);
				il.Emit(OpCodes.Ldc_I4, i);
				il.Emit(OpCodes.Ldarg, i + 1);
				if (parameterTypes[i].IsValueType) il.Emit(OpCodes.Box, parameterTypes[i]);
				il.Emit(OpCodes.Stelem_Ref);
			}
			il.Emit(OpCodes.Callvirt, typeof(IDynamicProxyInvocationHandler).GetMethod("Invoke"));

			if (method.ReturnType == typeof(void)) il.Emit(OpCodes.Pop);
			else if (method.ReturnType.IsValueType) il.Emit(OpCodes.Unbox_Any, method.ReturnType);
			else il.Emit(OpCodes.Castclass, method.ReturnType);
			il.Emit(OpCodes.Ret);

			typeBuilder.DefineMethodOverride(methodBuilder, method);
		}

		protected override void DoCleanupManagedResources()
		{
		}

		protected override void DoCleanupUnmanagedResources()
		{
		}
	}
}
