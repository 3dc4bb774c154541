using System;
using System.Collections.Generic;

/// <summary>
/// A binary max-heap: Dequeue gives the element that compares greatest. (AStar's Score compares in
/// reverse, so for it the greatest is the lowest f.)
/// </summary>
public class PelvivioPriorityQueue<T> where T : IComparable<T>
{
	private List<T> m_Heap;

	public PelvivioPriorityQueue(int capacity)
	{
		m_Heap = new List<T>(capacity);
	}

	public void Enqueue(T item)
	{
		m_Heap.Add(item);

		// Sift up.
		int index = m_Heap.Count - 1;
		while (index > 0)
		{
			int parent = (index - 1) / 2;
			if (m_Heap[index].CompareTo(m_Heap[parent]) <= 0)
			{
				break;
			}
			Swap(index, parent);
			index = parent;
		}
	}

	public T Dequeue()
	{
		if (m_Heap.Count == 0)
		{
			throw new InvalidOperationException("PelvivioPriorityQueue is empty");
		}

		T top = m_Heap[0];
		int last = m_Heap.Count - 1;
		m_Heap[0] = m_Heap[last];
		m_Heap.RemoveAt(last);

		// Sift down.
		int index = 0;
		int count = m_Heap.Count;
		while (true)
		{
			int left = index * 2 + 1;
			if (left >= count)
			{
				break;
			}
			int right = left + 1;
			int greater = (right < count && m_Heap[right].CompareTo(m_Heap[left]) > 0) ? right : left;
			if (m_Heap[greater].CompareTo(m_Heap[index]) <= 0)
			{
				break;
			}
			Swap(index, greater);
			index = greater;
		}

		return top;
	}

	public void Clear()
	{
		m_Heap.Clear();
	}

	private void Swap(int a, int b)
	{
		T temp = m_Heap[a];
		m_Heap[a] = m_Heap[b];
		m_Heap[b] = temp;
	}

	/// <summary>
	/// Self-test: queues random numbers (with repeats) and checks that they come out greatest
	/// first, also after a Clear and with enqueues between dequeues. Logs the result.
	/// </summary>
	public static void Test()
	{
		System.Random random = new System.Random();
		PelvivioPriorityQueue<int> queue = new PelvivioPriorityQueue<int>(4);
		bool passed = true;

		for (int round = 0; round < 2; ++round)
		{
			List<int> expected = new List<int>();
			for (int i = 0; i < 100; ++i)
			{
				int value = random.Next(-50, 50);
				queue.Enqueue(value);
				expected.Add(value);
				// Take one out now and then, so that dequeues and enqueues mix.
				if (i % 10 == 9)
				{
					expected.Sort();
					int greatest = expected[expected.Count - 1];
					expected.RemoveAt(expected.Count - 1);
					passed &= queue.Dequeue() == greatest;
				}
			}

			expected.Sort();
			expected.Reverse();
			foreach (int value in expected)
			{
				passed &= queue.Dequeue() == value;
			}
			passed &= queue.m_Heap.Count == 0;

			queue.Enqueue(1);
			queue.Clear();
			passed &= queue.m_Heap.Count == 0;
		}

		if (passed)
		{
			Debug.Log("PelvivioPriorityQueue.Test passed");
		}
		else
		{
			Debug.LogError("PelvivioPriorityQueue.Test FAILED");
		}
	}
}
