using System;
using System.Threading;

namespace Nucleus.Threading.Atomic
{
	/// <summary>
	/// Thread safe value holder
	/// </summary>
	/// <typeparam name="T">type of value, class instance</typeparam>
    public class AtomicReferenceValue<T> : IAtomicValue<T> where T: class
	{        
	    private T _value;

	    public AtomicReferenceValue(T value)
		{
			_value = value;
		}

			
		/// <summary>
		/// Reads(observes) current value, preserving consistency
		/// it's guaranteed that the result value was fully constructed and initialized by some thread(including current)
		/// </summary>
		/// <returns>current instance</returns>
		public T GetValue()
		{
			// CompareExchange with null against null never changes the value and works as a
			// full-fence read.
			return Interlocked.CompareExchange(ref _value, null, null);
		}

		/// <summary>
		/// Exchanges the current value with the specified one, preserving consistency/safety
		/// </summary>
		/// <param name="newValue"></param>
		/// <returns></returns>
		public T Exchange(T newValue)
		{
			// Returns the previous value.
			return (T)Interlocked.Exchange(ref _value, newValue);
		}

		/// <summary>
		/// Process the value _atomically
		/// This method blocks inside while(true) loop until Interlocked-Compare-And-Exchange runs successful
		/// </summary>
		/// <param name="processor"></param>
		/// <returns> 
		/// Depends from processor's returned value
		/// If it's an instance of type T then returns this value
		/// </returns>
		public R Process<R>(Func<T, R> processor) 
		{
		    // The first read is plain; if it is stale, the compare below fails and the loop
		    // retries with the value seen there.
		    var oldValue = _value;
				
			while(true)
			{					
				var result = processor.Invoke(oldValue);
				// A result of type T is stored; any other result, null included, is returned
				// without writing.
				var newValue = result as T;
				if (newValue != null)
				{
				    // The value is stored only if nothing replaced oldValue in the meantime;
				    // otherwise the processor runs again on the newer value.
				    var oldInstance = Interlocked.CompareExchange(ref _value, newValue, oldValue);
					if (ReferenceEquals(oldInstance, oldValue))
						return result;

					oldValue = oldInstance;
				}
				else
					return result;					
			}
		}				
	}
}
