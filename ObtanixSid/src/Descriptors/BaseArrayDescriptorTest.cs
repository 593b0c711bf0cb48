using System;
using NUnit.Framework;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
	[TestFixture]
	public class BaseArrayDescriptorTest
	{
		// --- Private Member data ---

		private readonly System.Globalization.CultureInfo _cultureInfo = new System.Globalization.CultureInfo("en-US", false);

		/// <summary>
		/// The 16 passed to the integer descriptor is used here as the device type behind every
		/// array made by CreateArrayDescriptorForTest.
		/// </summary>
		private static readonly IntegerDescriptor _expectedIntDesc = new IntegerDescriptor(16, true);
		/// <summary>
		/// Slope 2 and offset 1 in that order, as the named arguments in
		/// TestConvertToPrimitive_Expression show. User value = device * 2 + 1, so device 1 2 3
		/// becomes user 3 5 7.
		/// </summary>
		private static readonly ExpressionDescriptor _expressionDescriptor = new ExpressionDescriptor("Test", 2.0, 1.0);


		/// <summary>
		/// Minimal concrete array used to exercise the base class. Stream members throw because no
		/// test here reads or writes a stream.
		/// </summary>
		private class ArrayDescriptorForTest : BaseArrayDescriptor
		{
			private IDataTypeDescriptor _deviceDataType;
			private int _size;

			/// <summary>
			/// Size defaults to 4 elements. The tests that depend on element count pass it
			/// explicitly.
			/// </summary>
			public ArrayDescriptorForTest(IDataTypeDescriptor deviceDataType, ExpressionDescriptor expressionDescriptor, int size = 4)
				: base(expressionDescriptor, false)
			{
				_deviceDataType = deviceDataType;
				_size = size;
			}

			public override int Size { get { return _size; } }

			public override IDataTypeDescriptor DeviceDataType { get { return _deviceDataType; } }

			public override void WriteValueToStream(TextValue value, DataStream dataStream) { throw new NotImplementedException(); }

			public override TextValue ReadValueFromStream(DataStream dataStream) { throw new NotImplementedException(); }

			public override void WriteServlinkTypeIdToStream(DataStream dataStream) { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Tests converting a User string test value to DeviceUnits.
		/// </summary>
		[Test]
		public void TestUserToDeviceWithExpression()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			// Each element is inverted through the expression: (3 - 1) / 2 = 1, (5 - 1) / 2 = 2,
			// (7 - 1) / 2 = 3.
			var deviceUnits = descriptor.UserToDevice(TextValue.FromSpaceDelimited("3 5 7"));
			Assert.AreEqual("1 2 3", deviceUnits.ToString());
		}

		[Test]
		public void TestUserToDeviceWithoutExpression()
		{
			var descriptor = CreateArrayDescriptorForTest();
			var deviceUnits = descriptor.UserToDevice(TextValue.FromSpaceDelimited("1"));
			Assert.AreEqual("1", deviceUnits.ToString());
		}

		/// <summary>
		/// Tests converting a User string test value to a target value.
		/// </summary>
		[Test]
		public void TestUserToDeviceWhenNull()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			var deviceUnits = descriptor.UserToDevice(null);
			// A null input gives a null result rather than an exception.
			Assert.IsNull(deviceUnits);
		}

		/// <summary>
		/// Tests converting a string from device units to User units.
		/// </summary>
		[Test]
		public void TestDeviceToUser()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			var userUnits = descriptor.DeviceToUser(TextValue.FromSpaceDelimited("1 2 3"), string.Empty, System.Globalization.CultureInfo.InvariantCulture);
			Assert.AreEqual("3 5 7", userUnits.ToString());
		}

		[Test]
		public void TestDeviceToUserWhenNull()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			var userUnits = descriptor.DeviceToUser(null, string.Empty, System.Globalization.CultureInfo.InvariantCulture);
			Assert.IsNull(userUnits);
		}

		/// <summary>
		/// A test for <see cref="BaseArrayDescriptor.DeviceToUser"/> when the Descriptor has no expression.
		/// </summary>
		[Test]
		public void TestDeviceToUserWhenExpressionNull()
		{
			var descriptor = CreateArrayDescriptorForTest();
			var userString = descriptor.DeviceToUser(TextValue.FromSpaceDelimited("1"), string.Empty, System.Globalization.CultureInfo.InvariantCulture);
			Assert.AreEqual("1", userString.ToString());
		}

		/// <summary>
		/// Tests the DataTypeDescriptor property when an expression is passed to the constructor.
		/// </summary>
		[Test]
		public void TestDataTypeDescriptorWhenExpresssionIsNotNull()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			// With an expression the user-facing type is float, because scaled values need not be
			// whole numbers.
			Assert.That(descriptor.DataTypeDescriptor, Is.InstanceOf<FloatDescriptor>());
		}

		[Test]
		public void TestDataTypeDescriptorWhenExpresssionNull()
		{
			var descriptor = CreateArrayDescriptorForTest();
			// Without an expression the user-facing type stays the device integer type.
			Assert.That(descriptor.DataTypeDescriptor, Is.InstanceOf<IntegerDescriptor>());
		}

		/// <summary>
		/// Tests Increment() method with an <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestIncrementWithExpression()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			// The expected values show one step is 0.1 in user units with the expression present
			// (1.0 to 1.1) and 1 without it (1.0 to 2.0).
			var result = descriptor.Increment(ValueAsTextValue(1.0, _cultureInfo), null, _cultureInfo, 10);
			Assert.AreEqual(ValueAsString(1.1, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Increment() method when there is no <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestIncrementWithoutExpression()
		{
			var descriptor = CreateArrayDescriptorForTest();
			var result = descriptor.Increment(ValueAsTextValue(1.0, _cultureInfo), null, _cultureInfo, 10);
			Assert.AreEqual(ValueAsString(2.0, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Decrement() method with an <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestDecrementWithExpression()
		{

			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			var result = descriptor.Decrement(ValueAsTextValue(1.0, _cultureInfo), null, _cultureInfo, 10);
			Assert.AreEqual(ValueAsString(0.9, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Decrement() method when there is no <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestDecrementWithoutExpression()
		{
			var descriptor = CreateArrayDescriptorForTest();
			var result = descriptor.Decrement(ValueAsTextValue(2.0, _cultureInfo), null, _cultureInfo, 10);
			Assert.AreEqual(ValueAsString(1.0, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Add() method with an <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestAddWithExpression()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			var result = descriptor.Add(ValueAsTextValue(1.1, _cultureInfo), null, _cultureInfo, ValueAsTextValue(1.1, _cultureInfo));
			Assert.AreEqual(ValueAsString(2.2, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Add() method when there is no <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestAddWithoutExpression()
		{
			var descriptor = CreateArrayDescriptorForTest();
			var result = descriptor.Add(ValueAsTextValue(1.0, _cultureInfo), null, _cultureInfo, ValueAsTextValue(1.0, _cultureInfo));
			Assert.AreEqual(ValueAsString(2.0, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Subtract() method with an <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestSubtractWithExpression()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			var result = descriptor.Subtract(ValueAsTextValue(2.2, _cultureInfo), null, _cultureInfo, ValueAsTextValue(1.1, _cultureInfo));
			Assert.AreEqual(ValueAsString(1.1, _cultureInfo), result);
		}

		/// <summary>
		/// Tests subtract() method when there is no <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestSubtractWithoutExpression()
		{
			var descriptor = CreateArrayDescriptorForTest();
			var result = descriptor.Subtract(ValueAsTextValue(2.0, _cultureInfo), null, _cultureInfo, ValueAsTextValue(1.0, _cultureInfo));
			Assert.AreEqual(ValueAsString(1.0, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Multiply() method with an <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestMultiplyWithExpression()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			var result = descriptor.Multiply(ValueAsTextValue(2.2, _cultureInfo), null, _cultureInfo, ValueAsTextValue(2.2, _cultureInfo));
            // 2.2 * 2.2 in double arithmetic is 4.840000000000001, not 4.84. The "r" round-trip
            // format keeps that last digit, so the exact text matches.
            Assert.AreEqual(ValueAsString(4.840000000000001, _cultureInfo), result);
        }

		/// <summary>
		/// Tests Multiply() method when there is no <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestMultiplyWithoutExpression()
		{
			var descriptor = CreateArrayDescriptorForTest();
			var result = descriptor.Multiply(ValueAsTextValue(2.0, _cultureInfo), null, _cultureInfo, ValueAsTextValue(2.0, _cultureInfo));
			Assert.AreEqual(ValueAsString(4.0, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Divide() method with an <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestDivideWithExpression()
		{
			var descriptor = CreateArrayDescriptorForTest(_expressionDescriptor);
			var result = descriptor.Divide(ValueAsTextValue(2.1, _cultureInfo), null, _cultureInfo, ValueAsTextValue(2.0, _cultureInfo));
			Assert.AreEqual(ValueAsString(1.05, _cultureInfo), result);
		}

		/// <summary>
		/// Tests Divide() method when there is no <see cref="ExpressionDescriptor"/>
		/// </summary>
		[Test]
		public void TestDivideWithoutExpression()
		{
			var descriptor = CreateArrayDescriptorForTest();
			var result = descriptor.Divide(ValueAsTextValue(2.0, _cultureInfo), null, _cultureInfo, ValueAsTextValue(2.0, _cultureInfo));
			Assert.AreEqual(ValueAsString(1.0, _cultureInfo), result);
		}

		/// <summary>
		/// NUnit runs every combination: 8 and 32 against 1 and 2, four cases in all. ByteCount
		/// must equal the element byte count times the element count.
		/// </summary>
		[Test]
		public void TestByteCount([Values(8, 32)] int IntegerSize, [Values(1, 2)] int arraySize)
		{
			var dataType = new IntegerDescriptor(IntegerSize, isSigned: true);
			var descriptor = new ArrayDescriptorForTest(dataType, null, arraySize);
			Assert.That(descriptor.ByteCount, Is.EqualTo(descriptor.DeviceDataType.ByteCount * descriptor.Size));
		}


		/// <summary>
		/// Test TestConvertToPrimitive when the expected device data type is float and no expression is used.
		/// </summary>
		[Test]
		public void TestConvertToPrimitive()
		{
			var dataType = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
			VerifyConvertToPrimitive(dataType, null);
		}

		/// <summary>
		/// Test TestConvertToPrimitive when the expected device data type is an integer and expression is not null.
		/// </summary>
		[Test]
		public void TestConvertToPrimitive_Expression()
		{
			var expression = new ExpressionDescriptor(null, multiplier: 2, offset: 1);
			VerifyConvertToPrimitive(_expectedIntDesc, expression);
		}

		/// <summary>
		/// In both cases the elements come back as float: with a float device type and no
		/// expression, and with an integer device type behind an expression. The values keep their
		/// fractional digits.
		/// </summary>
		private void VerifyConvertToPrimitive(IDataTypeDescriptor dataType, ExpressionDescriptor expression)
		{
			var textValue = new TextValue(new[] { "1.23456", "2.34567", "3.45678" });
			// The size is taken from the value so the array length matches the three elements.
			var arrayDescriptor = new ArrayDescriptorForTest(dataType, expression, textValue.ElementCount);
			var actualResult = arrayDescriptor.ConvertToPrimitive(textValue);

			Assert.AreEqual(1.23456f, actualResult[0], "first primitive float not equal.");
			Assert.AreEqual(2.34567f, actualResult[1], "second primitive float not equal.");
			Assert.AreEqual(3.45678f, actualResult[2], "third primitive float not equal.");
			Assert.That(actualResult[0], Is.InstanceOf<float>(), "type is not float");
		}

		/// <summary>
		/// A test for <see cref="BaseArrayDescriptor.DefaultMinimumRangeLimit"/> and <see cref="BaseArrayDescriptor.DefaultMaximumRangeLimit"/>.
		/// </summary>
		[Test]
		public void TestDefaultRangeLimits()
		{
			var descriptor = new ArrayDescriptorForTest(_expectedIntDesc, null);

			Assert.That(descriptor.DefaultMinimumRangeLimit(), Is.EqualTo(descriptor.DeviceDataType.DefaultMinimumRangeLimit()));
			Assert.That(descriptor.DefaultMaximumRangeLimit(), Is.EqualTo(descriptor.DeviceDataType.DefaultMaximumRangeLimit()));
		}

		/// <summary>
		/// A test for <see cref="BaseArrayDescriptor.DefaultMinimumRangeLimit"/> and <see cref="BaseArrayDescriptor.DefaultMaximumRangeLimit"/> when an expression is present.
		/// </summary>
		[Test]
		public void TestDefaultRangeLimits_Expression()
		{
			var descriptor = new ArrayDescriptorForTest(_expectedIntDesc, _expressionDescriptor);

			// With an expression, the default limits are the device type limits passed through the
			// same expression, and they are marked as constant limits.
			Assert.That(descriptor.DefaultMinimumRangeLimit(), Is.EqualTo(ScaledLimit(descriptor.DeviceDataType.DefaultMinimumRangeLimit())));
			Assert.That(descriptor.DefaultMaximumRangeLimit(), Is.EqualTo(ScaledLimit(descriptor.DeviceDataType.DefaultMaximumRangeLimit())));
		}

		private RangeLimitDescriptor ScaledLimit(RangeLimitDescriptor deviceDefaultLimit)
		{
			var limit = _expressionDescriptor.Evaluate(deviceDefaultLimit.ConstantValue, null, System.Globalization.CultureInfo.InvariantCulture);
			return new RangeLimitDescriptor(true, limit);
		}


		#region private methods

		private static ArrayDescriptorForTest CreateArrayDescriptorForTest(ExpressionDescriptor expression = null)
		{
			return new ArrayDescriptorForTest(_expectedIntDesc, expression);
		}

		private string ValueAsString(double value, System.Globalization.CultureInfo cultureInfo)
		{
			// "r" gives a string that parses back to the same double, so expected and actual text
			// compare exactly under en-US.
			return value.ToString("r", cultureInfo);
		}

		private TextValue ValueAsTextValue(double value, System.Globalization.CultureInfo cultureInfo)
		{
			// Built through ValueAsString so the input text and the expected text share one
			// formatting.
			return new TextValue(ValueAsString(value, cultureInfo), cultureInfo);
		}

		#endregion
	}
}
