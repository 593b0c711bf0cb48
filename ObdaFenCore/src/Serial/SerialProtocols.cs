using ObdaFen.Core.Messages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Core.Serial
{
	public abstract class SerialProtocols
	{
		/// <summary>
		/// Returns true if there was a message in the buffer,
		/// Returns false if there was no messages in the buffer (not necessarily empty buffer)
		/// </summary>
		public static bool GetMotoSimSerialMessage(ref List<byte> buffer, ref List<byte> pids, out byte pid, out byte[] data, out int precision, out Messages.DataType datatype, out bool isNegative, out int interval)
		{
			/////////////
			//Header Info
			pid = 0x00;
			data = null;

			datatype = DataType.Single;
			precision = 0;
			isNegative = false;
			interval = 0;

			//Byte processing variables
			int byteCount, typeCode;

			//Count how many elements have been checked in the buffer so far
			int elementsChecked = 0;
			
			// Locks on the list object, so the receive worker and any other code that also locks
			// this list cannot interleave on it.
			lock (buffer)
			{
				int checksum;
				int i = 0;
				//Iterate through the entire buffer
				//-> Missed received messages can potentially contain 
				//	 outdated data before a serial buffer flush
				for (; i < buffer.Count; ++i)
				{
					//Test whether or not pid is valid
					//for scope of current running process
					if (pids.Contains(buffer[i]) && i + 2 < buffer.Count)
					{
						pid = buffer[i];

						//Keep track of the checksum as a sum of bytes
						checksum = (int)pid;

						//Second byte contains 4 pieces of info
						//	1. 8th bit: 1=Signed, 0=Unsigned
						//	2. 6th-4th bits: Enum indicating datatype
						//	3. 3rd-2nd bits: Enum indicating precision
						//  4. 1st-0th bits: Enum indicating whether the data is 1-byte, 2-byte, or 4-byte
						checksum += buffer[i + 1];
						typeCode = (buffer[i + 1] & 0x70) >> 4;
						isNegative = Convert.ToBoolean(buffer[i + 1] & 0x80);
						// The low two bits select the data length as 2^n: 0->1, 1->2, 2->4 bytes,
						// and 3->8, which reaches the default case and is skipped.
						byteCount = (int)Math.Pow(2, (0x03 & buffer[i + 1]));
						precision = (buffer[i + 1] & 0x0C) >> 2;

						//Third byte contains interval info (in tenths of a millisecond)
						interval = (int)(buffer[i + 2]);
						checksum += interval;

						switch (byteCount)
						{
							//===================
							//---One byte cases---
							//===================
							case 1:
								{
									//Check if there are sufficient bytes in buffer
									if (i + 4 < buffer.Count
										&& precision == 0) //Precision value should be 0 for 1-byte datatypes
									{
										//Assign data variable
										data = new byte[byteCount];
										data[0] = buffer[i + 3];

										//Update CRC checksum
										checksum += data[0];
										checksum += buffer[i + 4];

										//Check if checksum is a multiple of 0x100
										if (checksum % 0x100 == 0)
										{
											//Assign typeCode value to a datatype value
											//Should contain 0, 1, 2 for Boolean, UInt8, Int8
											if (typeCode == 0)
											{
												datatype = DataType.Boolean;

												//Remove buffer elements that were checked
												elementsChecked = elementsChecked + 5;
												// Here elementsChecked equals i, so i + 5 removes
												// the leading junk bytes together with the five
												// message bytes.
												buffer.RemoveRange(0, elementsChecked);
												return true;
											}
											else if (typeCode == 1)
											{
												datatype = DataType.UInt8;

												//Remove buffer elements that were checked
												elementsChecked = elementsChecked + 5;
												buffer.RemoveRange(0, elementsChecked);
												return true;
											}
											else if (typeCode == 2)
											{
												datatype = DataType.Int8;

												//Remove buffer elements that were checked
												elementsChecked = elementsChecked + 5;
												buffer.RemoveRange(0, elementsChecked);
												return true;
											}
										}

										//Update number of checked elements in buffer
										++elementsChecked;
									}
									//Insufficient number of bytes in the buffer for this serial message
									//-> Increment checked elements and continue
									else
									{
										++elementsChecked;
									}
								}
								break;

							//===================
							//---Two byte cases---
							//===================
							case 2:
								{
									//Check if there are sufficient bytes in buffer
									if (i + 5 < buffer.Count
										&& precision == 0) //Precision value should be 0 for 2-byte datatypes
									{
										//Assign data variable
										data = new byte[byteCount];
										data[0] = buffer[i + 3];
										data[1] = buffer[i + 4];

										//Update CRC checksum
										checksum += data[0];
										checksum += data[1];
										checksum += buffer[i + 5];

										//Check if checksum is a multiple of 0x100
										if (checksum % 0x100 == 0)
										{
											//Assign typeCode value to a datatype value
											//Should contain 3, 4 for UInt16, Int16, respectively
											if (typeCode == 3)
											{
												datatype = DataType.UInt16;

												//Remove buffer elements that were checked
												elementsChecked = elementsChecked + 6;
												buffer.RemoveRange(0, elementsChecked);
												return true;
											}
											else if (typeCode == 4)
											{
												datatype = DataType.Int16;

												//Remove buffer elements that were checked
												elementsChecked = elementsChecked + 6;
												buffer.RemoveRange(0, elementsChecked);
												return true;
											}
										}

										//Update number of checked elements in buffer
										++elementsChecked;
									}
									//Insufficient number of bytes in the buffer for this serial message
									//-> Increment checked elements and continue
									else
									{
										++elementsChecked;
									}
								}
								break;

							//===================
							//--Four byte cases--
							//===================
							case 4:
								{
									//Check if there are sufficient bytes in the buffer
									if(i + 7 < buffer.Count)
									{
										//Assign data variable
										data = new byte[byteCount];
										data[0] = buffer[i + 3];
										data[1] = buffer[i + 4];
										data[2] = buffer[i + 5];
										data[3] = buffer[i + 6];

										//Update CRC checksum
										checksum += data[0];
										checksum += data[1];
										checksum += data[2];
										checksum += data[3];
										checksum += buffer[i + 7];

										//Check if checksum is a multiple of 0x100
										if (checksum % 0x100 == 0)
										{
											//Assign typeCode value to a datatype value
											//Should contain 5, 6, or 7 for UInt32, Int32, or Float, respectively
											if (typeCode == 5)
											{
												datatype = DataType.UInt32;
												
												//Remove buffer elements that were checked
												elementsChecked = elementsChecked + 8;
												buffer.RemoveRange(0, elementsChecked);
												return true;
											}
											else if (typeCode == 6)
											{
												datatype = DataType.Int32;
												
												//Remove buffer elements that were checked
												elementsChecked = elementsChecked + 8;
												buffer.RemoveRange(0, elementsChecked);
												return true;
											}
											else if (typeCode == 7)
											{
												datatype = DataType.Single;
												
												//Remove buffer elements that were checked
												elementsChecked = elementsChecked + 8;
												buffer.RemoveRange(0, elementsChecked);
												return true;
											}
										}

										//Update number of checked elements in buffer
										++elementsChecked;
									}
									//Insufficient number of bytes in the buffer for this serial message
									//-> Increment checked elements and continue
									else
									{
										++elementsChecked;
									}
								}
								break;
							default:
								++elementsChecked;
								break;
						}
					}
					else
					{
						++elementsChecked;
					}
				}

				//This handles cases where the buffer may be corrupted somehow
				//-> Easily recoverable by checking each byte, doing a removerange
				//	 on the buffer messes things up. Will throw exceptions
				if (elementsChecked < 16 && elementsChecked > 0
					&& !(pids.Contains(buffer[0])
						&& (buffer.Count < 3
							|| ((0x03 & buffer[1]) < 3 && buffer.Count < (1 << (0x03 & buffer[1])) + 4))))
				{
					buffer.RemoveAt(0);
				}
				//Remove at most messages less than half of the packet size,
				//	this is just to cover cases where the messages are sent
				//	sequentially and you don't want to check for the same
				//	Messages sequentially.
				else if (elementsChecked > 0 && buffer.Count >= 16)
				{
					buffer.RemoveRange(0, 8);
				}
			}
			return false;
		}
	}
}
