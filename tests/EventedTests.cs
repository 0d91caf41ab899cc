/*
 * Checks that evented values raise ValueChanged only on a real change, passing the old value. It
 * also checks that EventedArrayList reports the elements passed through each of its add and remove
 * methods.
 */
using System.Collections;
using System.Collections.Generic;
using Alvaza.IxvoTro.Collections;
using Alvaza.ValueObjects;
using Xunit;

public class EventedTests
{
	/// <summary>
	/// Records each OldValue and checks that the event args name the object that raised it.
	/// </summary>
	static List<object> OldValues(EventedObject evented)
	{
		List<object> old = new List<object>();
		evented.ValueChanged += (sender, args) => { Assert.Same(evented, args.EventedObject); old.Add(args.OldValue); };
		return old;
	}

	[Fact]
	public void ValuesRaiseValueChangedWithTheOldValueOnlyOnAChange()
	{
		EventedObject evented = new EventedObject();
		List<object> old = OldValues(evented);
		evented.Value = "a";
		evented.Value = "a";
		evented.Value = "b";
		// The first change reports null as the old value, and setting the same value again raises
		// nothing.
		Assert.Equal(new object[] { null, "a" }, old);

		EventedBool flag = new EventedBool();
		old = OldValues(flag);
		flag.Value = false;
		flag.Value = true;
		Assert.Equal(new object[] { false }, old);
		Assert.True(flag);

		EventedInt number = new EventedInt();
		old = OldValues(number);
		// Setting 0 raises no event, yet the later change to 5 reports null as the old value.
		number.Value = 0;
		number.Value = 5;
		number.Value = 5;
		number.Value = 6;
		Assert.Equal(new object[] { null, 5 }, old);
		Assert.Equal(6, (int)number);

		EventedString text = new EventedString();
		old = OldValues(text);
		text.Value = "";
		text.Value = "x";
		text.Value = "x";
		text.Value = "y";
		Assert.Equal(new object[] { null, "x" }, old);
		Assert.Equal("y", text.ToString());
	}

	[Fact]
	public void ListRaisesItemAddedAndItemRemoved()
	{
		EventedArrayList list = new EventedArrayList();
		List<object> added = new List<object>(), removed = new List<object>();
		list.ItemAdded += (sender, args) => added.Add(args.item);
		list.ItemRemoved += (sender, args) => removed.Add(args.item);

		list.Add(1);
		list.Insert(0, 2);
		list.AddRange(new[] { 3, 4 });
		list.InsertRange(1, new[] { 5 });
		// SetRange puts 6 in place of 2 at index 0. The expected lists count 6 as added and never
		// report 2 as removed.
		list.SetRange(0, new[] { 6 });
		Assert.Equal(new object[] { 1, 2, 3, 4, 5, 6 }, added);
		Assert.Equal(new object[] { 6, 5, 1, 3, 4 }, list.ToArray());

		list.Remove(5);
		list.RemoveAt(0);
		list.RemoveRange(0, 1);
		list.Clear();
		// Remove takes 5, RemoveAt(0) takes 6, RemoveRange takes 1, and Clear takes 3 and 4, each
		// reported in that order.
		Assert.Equal(new object[] { 5, 6, 1, 3, 4 }, removed);
		Assert.Empty(list);
	}
}
