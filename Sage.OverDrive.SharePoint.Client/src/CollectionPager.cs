/*
 * Splits one sequence into consecutive pages of at most a fixed size, reading the source lazily
 * through one shared enumerator. The outer sequence hands out the same page reader each time and
 * refills its quota, until a page runs past the end of the source. Each page must be read through
 * before the next is asked for, because the end is noticed only while a page is being read.
 */
using System.Collections.Generic;

namespace Sage.OverDrive.SharePoint
{
	internal class CollectionPager<TElement> : IEnumerable<IEnumerable<TElement>>
	{
		#region Private Vars .........

		private IEnumerable<TElement> _source;
		private int _pageSize;
		#endregion .........


		#region Constructor .........

		public CollectionPager(IEnumerable<TElement> source, int pageSize)
		{
			_source = source;
			_pageSize = pageSize;
		}

		#endregion


		#region IEnumerable<T> Members .........

		public IEnumerator<IEnumerable<TElement>> GetEnumerator()
		{
			// One source enumerator and one reader serve every page, so reading a page a second
			// time continues from where the source stopped rather than restarting.
			PageReader reader = new PageReader(_source.GetEnumerator(), _pageSize);
			yield return reader;

			while (!reader.IsFinished)
			{
				reader.StartNextPage();
				yield return reader;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
		#region Nested page reader
		private class PageReader : IEnumerable<TElement>
		{
			#region Private Vars .........
			private IEnumerator<TElement> _source;
			int _pageSize;
			int _numberToRead;
			#endregion .........

			public PageReader(IEnumerator<TElement> source, int pageSize)
			{
				_source = source;
				_pageSize = pageSize;
				_numberToRead = pageSize;
			}
			#region Properties .........
			public bool IsFinished { get; private set; }
			#endregion .........

			#region Methods .........

			public void StartNextPage()
			{
				if (IsFinished)
				{
					throw new System.InvalidOperationException();
				}
				_numberToRead = _pageSize;
			}

			#endregion


			#region IEnumerable<T> Members .........

			public IEnumerator<TElement> GetEnumerator()
			{
				while (_numberToRead > 0)
				{
					if (_source.MoveNext())
					{
						yield return _source.Current;
						_numberToRead--;
					}
					else
					{
						// With 10 items and a page size of 5, the third page is empty, because the
						// end is found only when MoveNext fails.
						IsFinished = true;
						yield break;
					}
				}
				yield break;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			#endregion
		}
		#endregion
	}
}
