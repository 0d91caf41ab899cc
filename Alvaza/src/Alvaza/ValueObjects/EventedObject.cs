using System;
using System.Runtime.CompilerServices;

namespace Alvaza.ValueObjects {
	/// <summary>
	/// Summary description for ValueObjects.
	/// </summary>
	public class EventedObject : MarshalByRefObject {

		//-------------------------------------------------------------------
		// data members

		private Object parent = null;

		
		//-------------------------------------------------------------------
		// constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public EventedObject ()
		{
		}

		//-------------------------------------------------------------------
		// Event Args class
		
		/// <summary>
		/// Contains the old value and the Valueechanged object fore the ValueChanged event.
		/// </summary>
		public class EventedObjectEventArgs : System.EventArgs {
			public EventedObject EventedObject;
			public Object OldValue;
			
			public EventedObjectEventArgs( EventedObject eventedObject, Object oldValue ) {
				EventedObject = eventedObject;
				OldValue = oldValue;
			}
		}

		//-------------------------------------------------------------------
		// delegate definition

		public delegate void ValueChangedEventHandler( object sender, EventedObjectEventArgs args );

		//-------------------------------------------------------------------
		// ValueChanged event

		private ValueChangedEventHandler ValueChangedHandler;

		/// <summary>
		/// Accessors lock on the instance, so concurrent subscribe and unsubscribe calls do not
		/// lose handlers.
		/// </summary>
		public event ValueChangedEventHandler ValueChanged {
			[MethodImpl(MethodImplOptions.Synchronized)] // lock(this)
			add {this.ValueChangedHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] // lock(this)
			remove {this.ValueChangedHandler -= value;}
		}

		//-------------------------------------------------------------------
		// member getters/setters
		
		public Object Parent {
			get {return parent;}
			set {
				parent = value;
			}
		}
	
		//-------------------------------------------------------------------
		// raise ValueChanged event

		protected void RaiseEvent( EventedObject thisObject, Object oldValue ) {
			// The handler field is read once, so an unsubscribe on another thread cannot leave it
			// null between the check and the call.
			ValueChangedEventHandler handler = ValueChangedHandler;
			if (handler != null )
				handler( thisObject, new EventedObjectEventArgs( thisObject, oldValue ));
		}

		//-------------------------------------------------------------------
		// EventedObject::Value - setter/getter

		protected volatile object m_Value;
	
		public Object Value {
            get {
                return m_Value;
            }

			set {
                // A null current value always counts as a change, so setting null over null still
                // raises ValueChanged. Otherwise the comparison uses Equals on the stored object.
                if( m_Value == null || !m_Value.Equals( value ) ) {
					Object oldValue = m_Value;
					m_Value = value;
					RaiseEvent( this, oldValue );
				}
			}
		}
	}

	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	
	/// <summary>
	/// Summary description for ValueObjects.
	/// </summary>
	public class EventedBool : EventedObject {
		
		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		// constructors

		public EventedBool() {
			// The default is stored as a boxed false so that Convert.ToBoolean in the getter has a
			// defined value from the start.
			this.m_Value = false;
		}
		
		public EventedBool(bool initialValue) {
			this.m_Value = initialValue;
		}
		
		//-------------------------------------------------------------------
		// EventedBool::Value - setter/getter

		public bool Value {
			get {
				// Convert.ToBoolean returns false when m_Value is null.
				return System.Convert.ToBoolean( m_Value );
			}
			set {
				// note: can't do value compare because of datagrid form system
				if( Value != value ) {
					Object oldValue = m_Value;
					m_Value = value;
					RaiseEvent( this, oldValue );
				}
			}
		}

		//-------------------------------------------------------------------
		// conversion operators
		
		public static implicit operator bool(EventedBool v) { return v.Value;}
	}

	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	
	/// <summary>
	/// Summary description for ValueObjects.
	/// </summary>
	public class EventedInt : EventedObject {
		
		//-------------------------------------------------------------------
		// EventedInt::Value - setter/getter
		
		public int Value {
			get {
				// A null m_Value converts to 0. Setting 0 on a fresh EventedInt therefore raises
				// no event.
				return System.Convert.ToInt32( m_Value );
			}
			set {
                // note: can't do value compare because of datagrid form system
                if( Value != value ) {
                    Object oldValue = m_Value;
                    m_Value = value;
                    RaiseEvent( this, oldValue );
                }
			}
		}

		//-------------------------------------------------------------------
		// conversion operators
		
		public static implicit operator int(EventedInt v) { return v.Value;}

	}
	
	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	
	/// <summary>
	/// Summary description for ValueObjects.
	/// </summary>
	public class EventedString : EventedObject
	{
		
		//-------------------------------------------------------------------
		// EventedString::Value - setter/getter
		
		virtual public string Value {
			get {
				// Convert.ToString gives an empty string for null. Setting "" on a fresh instance
				// therefore raises no event.
				return System.Convert.ToString( m_Value );
			}
            set {
                // note: can't do value compare because of datagrid form system
                if( Value != value ) {
                    Object oldValue = m_Value;
                    m_Value = value;
                    RaiseEvent( this, oldValue );
                }
            }
        }
	
		//-------------------------------------------------------------------
		// conversion operators
		
		public static implicit operator string(EventedString v) { return v.Value;}

		//-------------------------------------------------------------------
		// ToString
		
		public override string ToString() { return this.Value;}
	}
}
