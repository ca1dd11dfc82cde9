using System;
using System.Reflection;
using UnityEngine;

namespace RuntimeSupport
{
	internal class DelegateFieldBinder
	{
		/// <summary>
		/// High byte 0x02 marks the TypeDef metadata table, so a row number of 5 resolves as token
		/// 0x02000005.
		/// </summary>
		private const int TypeDefinitionToken = 0x02000000;

		/// <summary>
		/// High byte 0x06 marks the MethodDef table; the field's number must be a row index, not a
		/// full token.
		/// </summary>
		private const int MethodDefinitionToken = 0x06000000;

		internal static Module module;

		/// <summary>
		/// Resolves tokens against the static module, which must be set before any call.
		/// </summary>
		internal static void BindDelegateFields(int typeToken)
		{
			Type type = GetterProperty.SetParams(module, TypeDefinitionToken + typeToken, GetterProperty.IncludeSystem);
			FieldInfo[] fields = InvocationParams.SetParams(type, InvocationParams.AddGlobal);
			for (int index = 0; index < fields.Length; index++)
			{
				FieldInfo field = fields[index];
				MethodInfo method = (MethodInfo)CallbackProperty.SetParams(module, WorkerParams.SetParams(field, WorkerParams.InstantiateSystem) + MethodDefinitionToken, CallbackProperty.VerifySystem);
				// A static field takes a null target; the delegate's type is the field's declaring
				// type.
				AnnotationParams.SetParams(field, null, (MulticastDelegate)FieldProperty.SetParams(type, method, FieldProperty.RestartSystem), AnnotationParams.DestroyGlobal);
			}
		}

		public DelegateFieldBinder()
		{
			RuntimeSupport.HiddenStrings.CalculateWriter();
			RuntimeSupport.RuntimeState.AssetField();
		}

		internal delegate void ObjectHandler(object o);
	}
}
