using System.Collections.Generic;

namespace IXBERO.Scheduling
{
	/// <summary>
	/// Something that runs IYieldStatement coroutines: Scheduler through IXBEROScheduler, or Unity
	/// through UnityScheduler.
	/// </summary>
	public interface IScheduler
	{
		ICoroutine StartCoroutine(IEnumerator<IYieldStatement> routine);
	}

	/// <summary>
	/// What a coroutine may yield: each scheduler asks for the object it understands.
	/// </summary>
	public interface IYieldStatement
	{
		object UnityYieldable();
		object UnityYieldable(UnityEngine.MonoBehaviour runner);
		object IXBEROYieldable();
	}

	/// <summary>
	/// Handle of a started coroutine.
	/// </summary>
	public interface ICoroutine
	{
		void Stop();
		object IXBEROYieldable();
	}

	/// <summary>
	/// A coroutine that ends with a typed error.
	/// </summary>
	public interface ICoroutineTask<TError>
	{
	}

	/// <summary>
	/// A coroutine that ends with a typed result or a typed error.
	/// </summary>
	public interface ICoroutineTask<TResult, TError> : ICoroutineTask<TError>
	{
	}
}
