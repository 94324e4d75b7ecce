/*
 * Rewrites a user-facing filter expression into one that targets mapped entity properties and
 * stored values. The constructor parses the filter text and builds, from the cached project
 * template, the field lookup and value resolvers for the object type. Convert passes the parsed
 * tree through a variable resolver, a natural-sorting visitor and finally this visitor. The Visit
 * overloads swap field titles for mapped property names or wrapper operators, and swap displayed
 * values such as user names for ids. Properties that can't be filtered are blanked rather than
 * removed.
 */
using System;
using Newtonsoft.Json;
using DevExpress.Data.Filtering;
using aqua.Dto.Customization;
using aqua.Fields;
using aqua.Variables;
using aqua.Dto;
using NHibernate;
using log4net;
using aqua.DataAccess.Filtering.Variables;
using aqua.DataAccess.Caching;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.DataAccess.Filtering.FilterTranslators
{
	public class TitleFilterTranslator : GeneralCriteriaVisitor
	{
		private CriteriaOperator _Operator;
		private ObjectType _Type;
		private ProjectTemplate _Template;
		private TypedRFSWrapper _RFSWrapper;
		private ReferenceFieldSet _ReferenceFieldSet;
		private ValueResolverFactory _ValueResolver;
		private int _UserId;


		private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(TitleFilterTranslator));
		
		public TitleFilterTranslator(string _filter, int _projectId, ObjectType _type, int _userId)
		{			
			_Type = _type;
			_UserId = _userId;			
			// A null parse result is treated by Convert and IsFilterValid as having no filter at
			// all.
			_Operator = CriteriaOperator.Parse(_filter);
			_Template = ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>().Projects.GetCompleteProjectTemplateByProject(_projectId);
			_ReferenceFieldSet = new ReferenceFieldSet(_Template);
			_RFSWrapper = new TypedRFSWrapper(_type, _ReferenceFieldSet);
			_ValueResolver = new ValueResolverFactory(_projectId, _Template);
		}

		public CriteriaOperator Convert()
		{			
			if (_Operator == null)
			{
				return null;
			}
			// All three visitors act on the same tree in this order, and that tree itself is
			// returned. Variables are resolved with the user id before this visitor translates
			// field titles and values.
			VariableCriteriaVisitor vcv = new VariableCriteriaVisitor(new ServerVariableResolver(_UserId));
			_Operator.Accept(vcv);
			NaturalSortingVisitor nsv = new NaturalSortingVisitor(_ReferenceFieldSet, _Type);
			_Operator.Accept(nsv);
			_Operator.Accept(this);
			return _Operator;
		}

		public bool IsFilterValid()
		{
			if (_Operator == null)
			{
				return true;
			}
			// Checks the tree against the fields visible for this object type. A failure is logged
			// at debug level and returned as false.
			bool res = CriteriaVerificationHelper.IsCriteriaValidForProjectTemplate(
				_Operator, 
				_ReferenceFieldSet.GetCompactedFieldsForObjectType(_Type, FieldVisibility.Visible, null)
				);
			if (!res)
			{
				_Log.DebugFormat("Invalid filter detected at server side: {0}. See DF027108 for more information.", _Operator.ToString());
			}
			return res;
		}

		public override void Visit(BinaryOperator theOperator)
		{
			// Only a property on the left is translated. If it is not a filterable field, the
			// operator keeps a blanked property and an untouched value.
			AbstractField af = ConvertPropertyName(theOperator.LeftOperand as OperandProperty);
			if (af == null)
			{
				return;
			}
			CriteriaOperator leftPropOper = ConvertPropertyOperand(af, theOperator.LeftOperand as OperandProperty);
			if (leftPropOper != null)
			{
				// A non-null wrapper, either a formatted id or a normalized time span, replaces
				// the property; otherwise the renamed property stays.
				theOperator.LeftOperand = leftPropOper;
			} 
			// The right side is converted only when it is a literal value, and its success result
			// is not needed here.
			ConvertValue(af, theOperator.RightOperand as OperandValue);
		}

		public override void Visit(BetweenOperator theOperator)
		{
			AbstractField af = ConvertPropertyName(theOperator.TestExpression as OperandProperty);
			if (af == null)
			{
				return;
			}
			CriteriaOperator leftPropOper = ConvertPropertyOperand(af, theOperator.TestExpression as OperandProperty);
			if (leftPropOper != null)
			{
				theOperator.TestExpression = leftPropOper;
			}
			// If the lower bound can't be converted, the upper bound is left as given.
			if (!ConvertValue(af, theOperator.BeginExpression as OperandValue))
			{
				return;
			}
			ConvertValue(af, theOperator.EndExpression as OperandValue);
		}

		public override void Visit(InOperator theOperator)
		{
			
			AbstractField af = ConvertPropertyName(theOperator.LeftOperand as OperandProperty);
			if (af == null)
			{
				return;
			}
			CriteriaOperator leftPropOper = ConvertPropertyOperand(af, theOperator.LeftOperand as OperandProperty);
			if (leftPropOper != null)
			{
				theOperator.LeftOperand = leftPropOper;
			} 
			foreach (CriteriaOperator operand in theOperator.Operands)
			{
				// Conversion stops at the first value that can't be resolved, so later list values
				// stay unconverted.
				if (!ConvertValue(af, operand as OperandValue))
				{
					return;
				}
			}
		}

		public override void Visit(FunctionOperator theOperator)
		{
			// A function with no operands has nothing to translate.
			if (theOperator.Operands.Count == 0)
			{
				return;
			}
			else if (theOperator.Operands[0] is ConstantValue && ((theOperator.Operands[0] as ConstantValue).Value).ToString() == "FullTextSearch")
			{
				//custom fulltext function
				return;
			}
			
			else if (theOperator.Operands[0] is ConstantValue && ((theOperator.Operands[0] as ConstantValue).Value).ToString() == "Like")
			{
				// For the custom Like function, the name constant sits at index 0, the property at
				// index 1 and the pattern at index 2.
				AbstractField af2 = ConvertPropertyName(theOperator.Operands[1] as OperandProperty);
				if (af2 == null)
				{
					return;
				}
				CriteriaOperator leftPropOper2 = ConvertPropertyOperand(af2, theOperator.Operands[1] as OperandProperty);
				if (leftPropOper2 != null)
				{
					theOperator.Operands[1] = leftPropOper2;
				}
				ConvertValue(af2, (theOperator.Operands[2] as OperandValue));
				return;
			}
			// Other functions are expected to take the property first. Every later literal operand
			// is converted with that field, stopping at the first failure.
			AbstractField af = ConvertPropertyName(theOperator.Operands[0] as OperandProperty);
			if (af == null)
			{
				return;
			}
			CriteriaOperator leftPropOper = ConvertPropertyOperand(af, theOperator.Operands[0] as OperandProperty);
			if (leftPropOper != null)
			{
				theOperator.Operands[0] = leftPropOper;
			} 
			foreach (CriteriaOperator operand in theOperator.Operands)
			{
				if (operand is OperandValue)
				{
					if (!ConvertValue(af, operand as OperandValue))
					{
						return;
					}
				}
			}			
		}
		
		/// <summary>
		/// A property outside any handled operator is only renamed, or blanked if it is not
		/// filterable.
		/// </summary>
		public override void Visit(OperandProperty theOperand)
		{
			ConvertPropertyName(theOperand);
		}

		private bool ConvertValue(AbstractField _af, OperandValue _value)
		{
			// A missing value counts as a failed conversion, for example when the right side is
			// another property.
			if (_value == null)
			{
				return false;
			}
			object filterValue = _ValueResolver.GetValue(_af , _value.Value);
			// When the resolver gives null, the value keeps its original text and false is
			// returned, so range, list and function callers stop converting.
			if (filterValue == null)
			{
				//ivalid filter
				return false;
			}
			_value.Value = filterValue;							
			return true;
		}

		private AbstractField ConvertPropertyName(OperandProperty theOperand)
		{
			if (theOperand == null)
			{
				return null;
			}
			// The grid-safe name is turned back into the field title, which is the key the typed
			// field set uses to find the field.
			string propertyTitle = CompactedField.ConvertGridSafeFieldNameToTitle(theOperand.PropertyName);
			AbstractField af = _RFSWrapper.GetFieldForTitle(propertyTitle);
			if (af == null || af.BaseObjectFieldMapping == null || af.FilterableType == FilterableType.None)
			{
				//we simply invalidate filter for non-filterable properties (invalidating whole filter could lead to hiding objects that could be consideread as valid)
				theOperand.PropertyName = null;
				return null;
			}
			if (af is FieldId)
			{
				theOperand.PropertyName = "FormattedId"; //_Type prefix is provided later with FormattedId operator as a constant
			}			
			else
			{
				theOperand.PropertyName = af.BaseObjectFieldMapping.Name;
			}
			return af;
		}

		private CriteriaOperator ConvertPropertyOperand(AbstractField _af, OperandProperty theOperand)
		{
			if (theOperand == null)
			{
				return null;
			}

			// Id fields are compared through their formatted form, built from the type's prefix
			// and the formatted id length.
			if (_af is FieldId)
			{
				return new FormatIdOperator(aquaThinBaseObject.GetObjectTypePrefix(_Type), aquaThinBaseObject.GetLengthOfFormattedId(), theOperand);
			}
			else if (_af is FieldTimeSpanWithUnit)
			{
				// Time-span fields are replaced by an operator over their amount and unit columns,
				// so comparisons use the normalized value. Any other mapping type throws.
				BaseObjectTimeSpanWithUnitFieldMapping fieldMapping = _af.BaseObjectFieldMapping as BaseObjectTimeSpanWithUnitFieldMapping;
				if (fieldMapping == null)
				{
					throw new Exception("wrong mapping");
				}
				return new TimeSpanWithUnitOperator(new OperandProperty(fieldMapping.TimeSpanName), new OperandProperty(fieldMapping.UnitName));
			}
			
			// Null tells the caller to keep the renamed property as it is.
			return null;
		}

	
	}
}
