using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Alvaza.IxvoTro.Collections {
	//---------------------------------------------------------------------
	// EventedArrayList class definition

	/// <summary>
	/// ArrayList that provides ItemAdded/ItemRemoved events
	/// </summary>
	public class EventedArrayList : ArrayList {
		//---------------------------------------------------------------------
		// ItemEventArgs class definition

		/// <summary>
		/// Item events event argument container.
		/// </summary>
		public class ItemEventArgs : EventArgs {
			public Object item;
			public ItemEventArgs(Object item) {this.item = item;}
		}

		//---------------------------------------------------------------------
		// Private data members

		private ItemAddedEventHandler ItemAddedHandler;
		private ItemRemovedEventHandler ItemRemovedHandler;

		//---------------------------------------------------------------------
		// ItemAdded event

		/// <summary>
		/// declare ItemAdded event type
		/// </summary>
		public delegate void ItemAddedEventHandler(Object sender, ItemEventArgs args);

		/// <summary>
		/// ItemAdded event, fires when an item is added to the ArrayList.
		/// </summary>
		public event ItemAddedEventHandler ItemAdded {
			[MethodImpl(MethodImplOptions.Synchronized)] // lock(this)
			add {this.ItemAddedHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] // lock(this)
			remove {this.ItemAddedHandler -= value;}
		}

		//---------------------------------------------------------------------
		// ItemRemoved event

		/// <summary>
		/// declare ItemRemoved event type
		/// </summary>
		public delegate void ItemRemovedEventHandler(Object sender, ItemEventArgs args);

		/// <summary>
		/// ItemRemoved event, fires when an item is removed from the ArrayList
		/// </summary>
		public event ItemRemovedEventHandler ItemRemoved { 
			[MethodImpl(MethodImplOptions.Synchronized)] // lock(this)
			add {this.ItemRemovedHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] // lock(this)
			remove {this.ItemRemovedHandler -= value;}
		}			
		
		//---------------------------------------------------------------------
		// Overridden ArrayList member functions

		/// <summary>
		/// ArrayList::Add override.
		/// </summary>
		public override int Add(Object obj) {
			// Handlers run only after the base list has changed, so a subscriber already sees the
			// new item in the list.
			int ret = base.Add(obj);
			if(ItemAddedHandler != null)
                ItemAddedHandler(this, new ItemEventArgs(obj));
			return ret;
		}

        /// <summary>
        /// ArrayList::AddRange override.
        /// </summary>
        public override void AddRange(ICollection c) {
            // One ItemAdded event fires per element of c, after the whole range is in place. An
            // empty collection fires nothing. base.AddRange would call the InsertRange override,
            // which raises its own events.
            base.InsertRange(Count, c);
            if(ItemAddedHandler != null)
                foreach(Object obj in c)
                    ItemAddedHandler(this, new ItemEventArgs(obj));

        }
		
		/// <summary>
		/// ArrayList::Insert override.
		/// </summary>
		public override void Insert(int index, Object obj) {
			// Insert reports the same ItemAdded event as Add. The index is not passed to handlers.
			base.Insert(index, obj);
			if(ItemAddedHandler != null)
                ItemAddedHandler(this, new ItemEventArgs(obj));

		}
		
		/// <summary>
		/// ArrayList::InsertRange override.
		/// </summary>
		public override void InsertRange(int index, ICollection c) {
			base.InsertRange(index, c);
			if(ItemAddedHandler != null)
                foreach(Object obj in c)
				    ItemAddedHandler(this, new ItemEventArgs(obj));
		}	
			
		/// <summary>
		/// ArrayList::SetRange override.
		/// </summary>
		public override void SetRange(int index, ICollection c) {
			// SetRange overwrites existing slots but reports only ItemAdded for the new values. No
			// ItemRemoved fires for the values it replaces.
			base.SetRange(index, c);
			if(ItemAddedHandler != null)
                foreach(Object obj in c)
			        ItemAddedHandler(this, new ItemEventArgs(obj));
		}	

		/// <summary>
		/// ArrayList::Clear override.
		/// </summary>
		public override void Clear() {
			// The snapshot is taken only when someone listens, so that the removed items can still
			// be reported after base.Clear empties the list.
			ArrayList list = null;
			if(ItemRemovedHandler != null)
				list = (ArrayList)Clone();
			base.Clear();
			if(ItemRemovedHandler != null)
                foreach(Object obj in list)
                    ItemRemovedHandler(this, new ItemEventArgs(obj));

		}
		
		/// <summary>
		/// ArrayList::Remove override.
		/// </summary>
		public override void Remove(Object obj) {
			// ItemRemoved fires only when obj was in the list and was removed.
			// base.Remove would call the RemoveAt override, which raises its own event.
			int index = IndexOf(obj);
			if(index >= 0)
				base.RemoveAt(index);
			if(index >= 0 && ItemRemovedHandler != null)
                ItemRemovedHandler(this, new ItemEventArgs(obj));
		}

		/// <summary>
		/// ArrayList::RemoveAt override.
		/// </summary>
		public override void RemoveAt(int index) {
			// The item is read before removal, because after base.RemoveAt the index no longer
			// refers to it. An index out of range throws here, and no event fires.
			Object obj = this[index];
			base.RemoveAt(index);
			if(ItemRemovedHandler != null)
				ItemRemovedHandler(this, new ItemEventArgs(obj));
		}

		/// <summary>
		/// ArrayList::RemoveRange override.
		/// </summary>
		public override void RemoveRange(int index, int count) {
			// GetRange validates index and count before anything is removed. It is only a view of
			// the list, so a copy of it keeps the removed items for the events.
			ArrayList list = null;
			if(ItemRemovedHandler != null)
				list = new ArrayList(this.GetRange(index, count));
			base.RemoveRange(index, count);
			if(ItemRemovedHandler != null)
                foreach(Object obj in list)
                    ItemRemovedHandler(this, new ItemEventArgs(obj));
			
		}
	}
}
