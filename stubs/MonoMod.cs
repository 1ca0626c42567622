// Stand-in for MonoMod.RuntimeDetour.HookGen: a small replacement that hands each hook to Lib.Harmony.
// While a hook is on, every call of the method runs the hook, whose first argument orig runs the original. The hooked methods return nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen {
	public static class HookEndpointManager {
		static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
		static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
		[ThreadStatic] static MethodBase passing;
		public static void Add(MethodBase method, Delegate hook) {
			if (!hooks.TryGetValue(method, out List<Delegate> list)) {
				hooks[method] = list = new List<Delegate>();
				harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
			}
			list.Add(hook);
		}
		public static void Remove(MethodBase method, Delegate hook) {
			if (hooks.TryGetValue(method, out List<Delegate> list) && list.Remove(hook) && list.Count == 0) {
				hooks.Remove(method);
				harmony.Unpatch(method, HarmonyPatchType.Prefix, harmony.Id);
			}
		}
		//Runs the newest hook in place of the method; a call that orig lets through runs the original
		static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args) {
			if (passing == __originalMethod) {
				passing = null;
				return true;
			}
			Run(__originalMethod, hooks[__originalMethod].Count - 1, __instance, __args);
			return false;
		}
		static void Run(MethodBase method, int index, object self, object[] args) {
			if (index < 0) {
				passing = method;
				method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, args, null);
				return;
			}
			Delegate hook = hooks[method][index];
			MethodInfo invoke = hook.GetType().GetMethod("Invoke");
			Delegate orig = Orig(invoke.GetParameters()[0].ParameterType, call => Run(method, index - 1, method.IsStatic ? null : call[0], method.IsStatic ? call : call.Skip(1).ToArray()));
			object[] hookArgs = method.IsStatic ? args : args.Prepend(self).ToArray();
			invoke.Invoke(hook, BindingFlags.DoNotWrapExceptions, null, hookArgs.Prepend(orig).ToArray(), null);
		}
		//A delegate of the given type whose arguments go to call
		static Delegate Orig(Type type, Action<object[]> call) {
			MethodInfo invoke = type.GetMethod("Invoke");
			ParameterExpression[] parameters = invoke.GetParameters().Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
			Expression body = Expression.Invoke(Expression.Constant(call), Expression.NewArrayInit(typeof(object), parameters.Select(parameter => Expression.Convert(parameter, typeof(object)))));
			return Expression.Lambda(type, body, parameters).Compile();
		}
	}
}
