using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	// Note: This class used to inherit from DefaultSpecialName and implement INameLess 
	// in an attempt to accomodate EventListFilterRule, which behaves specially 
	// in the data grid.  Since we've somewhere along the way set up EventListFilterRule
	// to compare content directly from the dropdown items, we do not need this special 
	// behavior any more.  In addition, these classes may be handled some other way in Sign 
	// Pro, since they are persisted in that they are includes or excludes in queries or 
	// event triggers.  But we'll leave them here for now.
	[Serializable]
	[XmlInclude(typeof(BinaryOperation))]
	[XmlInclude(typeof(EventListFilterRule))]
	public abstract class BooleanValue : BaseLevel
	{
		// keep Name out of XML serialization
		[XmlIgnore]
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}
	}

	[Serializable]
	public class BinaryOperation : BooleanValue
	{
		#region Member Variables and Properties

		BinaryOperator _operator;
		[ExternalProperty("property_binaryOperator")]
		public virtual BinaryOperator Operator
		{
			get { return _operator; }
			set { _operator = value; }
		}

		/// <summary>
		/// Operator is written to XML as its enum name through this property and parsed back on
		/// read, so an unknown name makes the setter throw.
		/// </summary>
		[XmlIgnore]
		public virtual string SerializableOperator 
		{ 
			get { return Operator.ToString(); } 
			set { Operator = (BinaryOperator)System.Enum.Parse(typeof(BinaryOperator), value); } 
		}
	
		BooleanValue _left;
		[ExternalProperty("property_leftValue")]
		public virtual BooleanValue Left
		{
			get { return _left; }
			// Left and Right go through ProcessChange, so a same-type operand is assigned into the
			// existing object instead of replaced, while Operator and Not are set directly.
			set { this.ProcessChange(ref _left, value); }
		}

		BooleanValue _right;
		[ExternalProperty("property_rightValue")]
		public virtual BooleanValue Right
		{
			get { return _right; }
			set { this.ProcessChange(ref _right, value); }
		}

		bool _not;

		[ExternalProperty("property_not")]
		public virtual bool Not
		{
			get { return _not; }
			set { _not = value; }
		}
		#endregion

		#region

		// this does not include base member vars.
		// if base members are added to this class, base.Equals() must be called here or
		// added to the comparision in the following equals(); usually base.Equals().
		public override bool Equals(object obj)
		{			
			// Any object that is not a BinaryOperation, including null, is unequal.
			BinaryOperation left = obj as BinaryOperation;
			if (left == null) return false;

			// same references should be quick to determine equality.
			if (ReferenceEquals(this, obj)) return true;

			// Operands are compared by value, so two separately built trees with the same shape
			// are equal.
			if (Operator.Equals(left.Operator) &&
				Not.Equals(left.Not) &&
				EqualsHelpers.ObjectEquals(Left, left.Left) &&
				EqualsHelpers.ObjectEquals(Right, left.Right)
			)
			{
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			// XOR makes swapped Left and Right operands hash alike; this is allowed, since only
			// equal objects must share a hash.
			return Operator.GetHashCode() ^ Not.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(Left) ^ EqualsHelpers.ObjectGetHashCode(Right);
		}
		#endregion

	
		#region DataObjectInterface
		public override void Assign(object source)
		{
			if (this == source) return;
			base.Assign(source);
			var copy = (BinaryOperation)source;

			// When cloning, operands are deep copied so the copy never shares subtrees with the
			// source; otherwise the operand references are taken as they stand.
			Left = Cloning ? this.Clone<BooleanValue>(copy.Left) : copy.Left;
			Right = Cloning ? this.Clone<BooleanValue>(copy.Right) : copy.Right;
			Operator = copy.Operator;
			Not = copy.Not;
		}
		/// <summary>
		/// Returns the left and right operands
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Null operands are left out, so a half-built expression yields only the operands
				// it has.
				var dependents = new List<ILevel>(base.DependentPersistentItems);
				if (Left != null) dependents.Add(Left);
				if (Right != null) dependents.Add(Right);
				return dependents;
			}
		}
		#endregion
		
	}


}
