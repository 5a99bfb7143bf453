/*
 * Random helpers built on UnityEngine.Random. RandomValue gives an integer in a half-open range;
 * the in-place Fisher-Yates shuffles use it, and so does GetRandomElements, which picks from a
 * shuffled copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Modules.utils
{
	public class CDRandom
	{
		/// <summary>
		/// Returns an int from min up to max - 1, because clamping Random.value to 0.9999 keeps the
		/// result below max. For example, min 0, max 5 and value 1.0 give floor(4.9995) = 4. Equal
		/// bounds return min.
		/// </summary>
		public static int RandomValue(int min,int max)
		{
			float randomValue = Mathf.Floor(Mathf.Clamp(Random.value, 0.0F, 0.9999F) * (max - min)) + min;
			return (int)randomValue;
		}
	
		/// <summary>
		/// Swaps each position, going from the end, with a random index at or before it. Arrays of
		/// 0 or 1 elements stay unchanged.
		/// </summary>
		public static void ShaffleArray<T>(ref T[] array)
		{
			for (int i = array.Length - 1; i > 0; i-- )
			{
				int n = RandomValue(0,i+1);
				T temp = array[i];
				array[i] = array[n];
				array[n] = temp;
			}
		}
		
		//creates random list out of given IEnumerable
		public static List<T> ShaffleArray<T>(IEnumerable<T> array)
		{
			List<T> list = new List<T>(array);
			ShaffleList(ref list);
			return new List<T>(list);
		} 
		
		public static void ShaffleList<T>(ref List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i-- )
			{
				int n = RandomValue(0,i+1);
				T temp = list[i];
				list[i] = list[n];
				list[n] = temp;
			}
		}
		
		/// <summary>
		/// Works on a shuffled copy and leaves aArray unchanged. Returns the first n elements, or
		/// all of them when n exceeds the length.
		/// </summary>
		public static T[] GetRandomElements<T>(int n, T[] aArray)
		{
			T[] array = new T[aArray.Length];
			Array.Copy(aArray,array,aArray.Length);
			ShaffleArray(ref array);
			
			T[] result = new T[n < aArray.Length ? n : aArray.Length];
			Array.Copy(array,result,result.Length);
			return result;
		}
		
		public static string GetRandomString(int length)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			char[] stringChars = new char[length];
			
			System.Random random = new System.Random();
			
			for( int i = 0; i < stringChars.Length; i++ )
			{
				stringChars[i] = chars[random.Next(chars.Length)];
			}
			
			return new string( stringChars );
		}
	}
}
