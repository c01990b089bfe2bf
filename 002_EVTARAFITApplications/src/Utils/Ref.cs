namespace EVTARA.FIT.Applications.Utils {
	/// <summary>
	/// Utilitarian class for holding a reference to a value,
	/// allowing 'modification' of this object with all callers
	/// seeing it.
	/// </summary>
	/// <typeparam name="T">The type of the value being held.</typeparam>
	public class Ref<T> {
		public Ref() {
			Value = default( T );
		}
		public Ref( T value ) {
			Value = value;
		}
		public T Value { get; set; }
		
		// Introduce implicit conversions so that collection initializers look
		// 'normal'
		public static implicit operator T( Ref<T> r ) {
			return r.Value;
		}
		public static implicit operator Ref<T>( T t ) {
			return new Ref<T>( t );
		}
	}
}
