using System;
using System.Collections;
namespace Util.Collections.Specialized
{
	/// <summary>
	/// ByteArrayFragments is a series of byte arrays that, when combined, acts as
	/// a single continuous byte array without the need to consolidate all those
	/// byte arrays into a single byte array.
	/// 
	/// Each byte array (its processed length, specified offset to length pair) is
	/// like a fragment, and when combined, it makes a whole.
	/// </summary>
	public class ByteArrayFragments
	{
		/// <summary>
		/// Slot numbers into the fragments array. Entry i of each list describes fragment i: its
		/// backing array, where its bytes start in that array, and how many bytes it holds.
		/// </summary>
		private const int BYTES = 0, OFFSET = 1, LENGTH = 2;
		/// <summary>
		/// Three parallel lists. Every add, insert, replace or remove must touch all three at the
		/// same position, or the arrays, offsets and lengths of the fragments fall out of step.
		/// </summary>
		private ArrayList[] fragments;
		// keep the total length of the byte arrays to reduce GetLength()'s
		// O(n) complexity to O(1)
		private int length;

		/// <summary>
		/// The length of the contents.
		/// </summary>
		public int Length
		{
			// Cached sum of every fragment's LENGTH entry, so each method that changes the lists
			// also adjusts it by the same amount.
			get { return length; }
		}

		/// <summary>
		/// The amount of fragments stored.
		/// </summary>
		private int Count
		{
			// Number of fragments, not bytes. The three lists always hold the same count, so any
			// of them would do.
			get { return fragments[BYTES].Count; }
		}

		public ByteArrayFragments()
		{
			length = 0;
			fragments = new ArrayList[]{ new ArrayList(), new ArrayList(), new ArrayList() };
		}

		/// <summary>
		/// Adds the array of bytes into this class and treats it as a fragment.
		/// </summary>
		/// <param name="bytes">the byte array to add into this class.</param>
		public void addFragment(byte[] bytes)
		{
			if(bytes == null) throw new ArgumentNullException("bytes");

			addFragment(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Adds <paramref name="length"/> amount of bytes in the byte array <paramref name="bytes"/>
		/// into this class, and treats it as a fragment.
		/// </summary>
		/// <param name="bytes">the byte array to add into this class.</param>
		/// <param name="length">the amount of bytes from the byte array to add into this class.</param>
		public void addFragment(byte[] bytes, int length)
		{ addFragment(bytes, 0, length); }

		/// <summary>
		/// Copies <paramref name="length"/> amount of bytes in the byte array <paramref name="bytes"/>
		/// into this class starting from <paramref name="offset"/>, and treats it as
		/// a fragment.
		/// </summary>
		/// <param name="bytes">the byte array to add into this class.</param>
		/// <param name="offset">the starting position within the byte array.</param>
		/// <param name="length">the length of bytes within the byte array, starting
		/// from <paramref name="offset"/>.</param>
		public void addFragment(byte[] bytes, int offset, int length)
		{
			
			if(bytes == null) throw new ArgumentNullException("bytes");
			// Because offset must be below bytes.Length, an empty array is always rejected.
			// Together with the length check, this means no fragment of zero bytes is ever stored.
			if(offset < 0 || offset >= bytes.Length) throw new ArgumentException("must be within the bounds of the byte array", "offset");
			if(length <= 0) throw new ArgumentException("must be greater than 0", "length");
			if(offset + length > bytes.Length) throw new ArgumentException("offset + length must be within the bounds of the byte array");

			// The caller's array is kept by reference, not copied. Later writes to that array show
			// through in this buffer.
			fragments[BYTES].Add(bytes);
			fragments[OFFSET].Add(offset);
			fragments[LENGTH].Add(length);

			this.length += length;
		}

		/// <summary>
		/// Inserts the array of bytes <paramref name="bytes"/> at position <paramref name="index"/>
		/// and treats it as a fragment.
		/// </summary>
		/// <param name="index">the position in the total fragments to insert the byte array.</param>
		/// <param name="bytes">the byte array to insert.</param>
		public void insertFragment(int index, byte[] bytes)
		{
			if(bytes == null) throw new ArgumentNullException("bytes");

			insertFragment(index, bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Copies <paramref name="length"/> amount of bytes from the array of bytes
		/// <paramref name="bytes"/> at position <paramref name="index"/> and and treats
		/// it as a fragment.
		/// </summary>
		/// <param name="index">the position in the total fragments to insert the byte array.</param>
		/// <param name="bytes">the byte array to insert.</param>
		/// <param name="length">the length of bytes within the byte array.</param>
		public void insertFragment(int index, byte[] bytes, int length)
		{ insertFragment(index, bytes, 0, length); }

		/// <summary>
		/// Copies <paramref name="length"/> amount of bytes in the byte array <paramref name="bytes"/>
		/// starting from position <paramref name="offset"/> within the byte array, at
		/// position <paramref name="index"/> and and treats it as a fragment.
		/// </summary>
		/// <param name="index">the position in the total fragments to insert the byte array.</param>
		/// <param name="bytes">the byte array to insert.</param>
		/// <param name="offset">the starting position within the byte array.</param>
		/// <param name="length">the length of bytes within the byte array, starting
		/// from <paramref name="offset"/>.</param>
		public void insertFragment(int index, byte[] bytes, int offset, int length)
		{
			if(bytes == null) throw new ArgumentNullException("bytes");
			if(offset < 0 || offset >= bytes.Length) throw new ArgumentException("must be within the bounds of the byte array", "offset");
			if(length <= 0) throw new ArgumentException("must be greater than 0", "length");
			if(offset + length > bytes.Length) throw new ArgumentException("offset + length must be within the bounds of the byte array");
			// This check uses the total byte count, so index is a byte position in the combined
			// contents, not a fragment number; index Length appends.
			if(index < 0 || index > Length) throw new ArgumentException("must be within the bounds of the combined fragments", "index");

			if(index == Length)
				addFragment(bytes, offset, length);
			else {
				// find the first fragment where the start of the fragment is greater
				// than the index
				int testIdx = 0, maxIdx = -1, fIdx = 0, fLen;
				// Walks the fragments, summing their lengths, until it reaches the one holding
				// byte position index. maxIdx is that position inside the fragment's backing
				// array. Example: lengths 4 then 6, the second with offset 2, and index 7 give
				// testIdx 4 and maxIdx 2 + 3 = 5.
				while(maxIdx == -1 && fIdx < Count) {
					fLen = (int)fragments[LENGTH][fIdx];
					if(testIdx + fLen > index)
						maxIdx = (int)fragments[OFFSET][fIdx] + (index - testIdx);
					else {
						testIdx += fLen;
						fIdx++;
					}
				}
				
				int fOffset = (int)fragments[OFFSET][fIdx];
				int fLength = (int)fragments[LENGTH][fIdx];

				// The position falls on the first byte of a fragment, so the new fragment goes in
				// front of it without splitting anything.
				if(maxIdx == fOffset) {
					fragments[BYTES].Insert(fIdx, bytes);
					fragments[OFFSET].Insert(fIdx, offset);
					fragments[LENGTH].Insert(fIdx, length);
				} else {
					// Splits the fragment into two fresh arrays with offset 0, with the new
					// fragment between them. Example: offset 2, length 6 (bytes 2..7) and maxIdx 5
					// give a cutoff of 3 bytes and a leftover of 3 bytes, and neither part is
					// empty.
					byte[] fragmentBytes = (byte[])fragments[BYTES][fIdx];
					int end = fOffset + fLength - 1;
					byte[] cutoff = new byte[maxIdx - fOffset];
					byte[] leftover = new byte[end - maxIdx + 1];
					// copy the fragment from its start up to the insertion point
					Array.Copy(fragmentBytes, fOffset, cutoff, 0, maxIdx - fOffset);
					// copy the rest of the fragment after the insertion point until its end
					Array.Copy(fragmentBytes, maxIdx, leftover, 0, end - maxIdx + 1);

					fragments[BYTES][fIdx] = cutoff;
					fragments[OFFSET][fIdx] = 0;
					fragments[LENGTH][fIdx] = cutoff.Length;

					// Inserting at fIdx + 1 and then fIdx + 2 keeps the order: cutoff, new bytes,
					// leftover.
					fragments[BYTES].Insert(fIdx + 1, bytes);
					fragments[OFFSET].Insert(fIdx + 1, offset);
					fragments[LENGTH].Insert(fIdx + 1, length);

					fragments[BYTES].Insert(fIdx + 2, leftover);
					fragments[OFFSET].Insert(fIdx + 2, 0);
					fragments[LENGTH].Insert(fIdx + 2, leftover.Length);
				}

				this.length += length;
			}

		}

		/// <summary>
		/// Removes all fragments contained by this class.
		/// </summary>
		public void clear()
		{
			for(int i = 0; i < fragments.Length; i++)
				fragments[i].Clear();
			
			length = 0;
		}
		
		/// <summary>
		/// Returns an single container array that houses the contents of each individual byte array.
		/// </summary>
		/// <returns>an array that houses the bytes of each fragment.</returns>
		public byte[] toSingleArray()
		{
			// Sized from the field. With no fragments this returns an empty array, whereas
			// getBytes() throws because index 0 is not below Length.
			byte[] bytes = new byte[length];
			
			int totalOffset = 0;
			for(int i = 0; i < Count; i++) {
				byte[] b = (byte[])fragments[BYTES][i];
				int offset = (int)fragments[OFFSET][i];
				// This local hides the field, but only inside the loop.
				int length = (int)fragments[LENGTH][i];
				
				Array.Copy(b, offset, bytes, totalOffset, length);
				totalOffset += length;
			}
			
			return bytes;
		}

		/// <summary>
		/// Returns the entire array of fragments up to the total amount of bytes
		/// processed so far.
		/// 
		/// The first byte of the array is the first byte of the first fragment, and
		/// the last byte of the array is the last byte of the last fragment.
		/// </summary>
		/// <returns>the combined array of bytes from all of the fragments.</returns>
		public byte[] getBytes()
		{ return getBytes(0, Length); }

		/// <summary>
		/// Returns the entire array of fragments from position <paramref name="index"/>
		/// onwards; and up to the total amount of bytes processed so far.
		/// 
		/// The first byte of the array is the first byte of the first fragment
		/// found at the <paramref name="index"/>, and the last byte of the array
		/// is the last byte of the last fragment.
		/// </summary>
		/// <param name="index">the starting position in the byte array to obtain the bytes from.</param>
		/// <returns>the combined array of bytes from all of the fragments within the
		/// range between <paramref name="index"/> and the end of all fragments.</returns>
		public byte[] getBytes(int index)
		{ return getBytes(index, Length - index); }

		/// <summary>
		/// Returns a range of bytes from the beginning of the fragments until the
		/// bounds of <paramref name="length"/> have been reached.
		/// 
		/// The expected output is a byte array with length <paramref name="length"/>
		/// that contains in an overall sense, the first byte of the first fragment
		/// and the last byte the fragment with length <paramref name="length"/> - 1
		/// 
		/// If <paramref name="length"/> is longer than the actual length of the
		/// total fragments, only the legit content of each fragment is returned.
		/// </summary>
		/// <param name="index">the starting position in the byte array to obtain the bytes from.</param>
		/// <param name="length">the length of the range of bytes to obtain from all fragments starting from <paramref name="index"/>.</param>
		/// <returns>an array with all of the fragments from <paramref name="index"/> up to the end,
		/// or <paramref name="length"/> if lenghth is shorter than the overall end.</returns>
		public byte[] getBytes(int index, int length)
		{
			// The parameter hides the field, so the total byte count must be read through
			// this.length.
			if(index < 0 || index >= this.length) throw new ArgumentException("must be within the bounds of the combined fragments", "index");
			if(length <= 0) throw new ArgumentException("must be greater than 0", " length");
			if(index + length > this.length) throw new ArgumentException("index + length must be within the bounds of the byte array");

			// Same walk as in insertFragment. minIdx is the first wanted byte inside fragment
			// fIdx's backing array.
			int testIdx = 0, minIdx = -1, fIdx = 0, fLen;
			while(minIdx == -1 && fIdx < Count) {
				fLen = (int)fragments[LENGTH][fIdx];
				if(testIdx + fLen > index)
					minIdx = (int)fragments[OFFSET][fIdx] + (index - testIdx);
				else {
					testIdx += fLen;
					fIdx++;
				}
			}
			
			byte[] bytes = new byte[length];

			// max length that the fragment can write to the final array in one go
			int max = (int)fragments[OFFSET][fIdx] + (int)fragments[LENGTH][fIdx] - minIdx;
			max = max > length ? length : max;
			Array.Copy((byte[])fragments[BYTES][fIdx], minIdx, bytes, 0, max);
			testIdx = max;
			fIdx++;

			for(; testIdx < length && fIdx < Count; fIdx++) {
				byte[] fragBytes = (byte[])fragments[BYTES][fIdx];
				int offset = (int)fragments[OFFSET][fIdx];
				int fragLength = (int)fragments[LENGTH][fIdx];

				// Trims the last fragment that is copied. Example: length 10, testIdx 8 and
				// fragLength 5 copy 2 bytes.
				int actual = testIdx + fragLength > length ? length - testIdx : fragLength;
				Array.Copy(fragBytes, offset, bytes, testIdx, actual);
				testIdx += actual;
			}
			
			return bytes;
		}

		/// <summary>
		/// Removes <paramref name="length"/> amount of bytes from the total fragments,
		/// starting with the element at <paramref name="index"/> and counting from
		/// there.
		/// </summary>
		/// <param name="index">the position in the total fragments to start removing.</param>
		/// <param name="length">the amount of bytes to remove.</param>
		public void removeBytes(int index, int length)
		{
			if(index < 0 || index >= this.length) throw new ArgumentException("must be within the bounds of the combined fragments", "index");
			if(length <= 0) throw new ArgumentException("must be greater than 0", " length");
			if(index + length > this.length) throw new ArgumentException("index + length must be within the bounds of the byte array");

			int maxIndex, i, testIdx, minIdx, maxIdx, tIdx, fIdx, lIdx;
			
			testIdx = 0;
			i = 0;
			minIdx = -1;
			maxIdx = -1;
			tIdx = 0;
			// Inclusive position of the last byte removed. Example: index 3 with length 4 gives 6.
			maxIndex = index + length - 1;

			while(minIdx == -1 && i < Count) {
				int length2 = (int)fragments[LENGTH][i];
				if(testIdx + length2 > index)
					minIdx = (int)fragments[OFFSET][i] + (index - testIdx);
				else {
					testIdx += length2;
					i++;
				}
			}
			
			// Where fragment i starts in the combined contents, the same reckoning as maxIndex.
			testIdx = index - (minIdx - (int)fragments[OFFSET][i]);
			tIdx = i;

			while(maxIdx == -1 && tIdx < Count) {
				int length2 = (int)fragments[LENGTH][tIdx];
				if(testIdx + length2 > maxIndex)
					maxIdx = (int)fragments[OFFSET][tIdx] + (maxIndex - testIdx);
				else {
					testIdx += length2;
					tIdx++;
				}
			}
			
			fIdx = i;
			lIdx = tIdx;

			// The whole range lies in one fragment.
			if(tIdx == i) {
				byte[] sourceBytes = (byte[])fragments[BYTES][i];
				int sourceLength = (int)fragments[LENGTH][i];
				int sourceOffset = (int)fragments[OFFSET][i];

				// When the range covers the whole fragment, nothing is rebuilt here. fIdx stays
				// equal to lIdx, so the loop below drops the fragment.
				if(sourceLength - length > 0) {
					// Example: offset 2, length 6, minIdx 4 and maxIdx 5 give before 2, after 2
					// and a new fragment of 4 bytes.
					byte[] destBytes = new byte[sourceLength - length];

					int end = sourceOffset + sourceLength - 1;
					int before = minIdx - sourceOffset;
					int after = end - maxIdx;
					// copy the bytes from the start of the fragment up to where the index starts
					Array.Copy(sourceBytes, sourceOffset, destBytes, 0, before);
					// copy the rest of the fragment after the removed range until its end
					Array.Copy(sourceBytes, maxIdx + 1, destBytes, before, after);

					fragments[BYTES][i] = destBytes;
					fragments[OFFSET][i] = 0;
					fragments[LENGTH][i] = destBytes.Length;
					// Moving fIdx past lIdx keeps the rebuilt fragment out of the removal loop.
					fIdx++;
				}
			} else {
				int offset = (int)fragments[OFFSET][i];
				int offset2 = (int)fragments[OFFSET][tIdx];
				int length2 = (int)fragments[LENGTH][tIdx];
				int end2 = offset2 + length2 - 1;

				// keep the part of the first fragment before the removed range
				if(minIdx - offset > 0) {
					byte[] bytes1 = (byte[])fragments[BYTES][i];
					byte[] destBytes1 = new byte[minIdx - offset];
					Array.Copy(bytes1, offset, destBytes1, 0, minIdx - offset);
					
					fragments[BYTES][i] = destBytes1;
					fragments[OFFSET][i] = 0;
					fragments[LENGTH][i] = destBytes1.Length;
					// The trimmed first fragment is kept, so removal starts after it.
					fIdx++;
				}

				// keep the part of the last fragment after the removed range
				if(maxIdx != end2) {
					byte[] bytes2 = (byte[])fragments[BYTES][tIdx];
					int end = end2 - maxIdx;
					byte[] destBytes2 = new byte[end];

					Array.Copy(bytes2, maxIdx + 1, destBytes2, 0, end);
					
					fragments[BYTES][tIdx] = destBytes2;
					fragments[OFFSET][tIdx] = 0;
					fragments[LENGTH][tIdx] = destBytes2.Length;
					// The trimmed last fragment is kept, so removal stops before it.
					lIdx--;
				}
			}
			
			// remove the fragments that were removed entirely
			for(int j = fIdx; j <= lIdx; j++) {
				fragments[BYTES].RemoveAt(fIdx);
				fragments[OFFSET].RemoveAt(fIdx);
				fragments[LENGTH].RemoveAt(fIdx);
			}
			
			this.length -= length;
		}
	}
}
