/*
 * Drives timed bar indicators, one child RectTransform per indColors entry, each tinted with its
 * color and hidden in Start, which must run before the other calls. StartIndicator shows a bar and
 * records its full time, UpdateIndicator scales its width by the time left, and SortIndicators
 * reorders the bars by length.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BebuffIndicator : MonoBehaviour {

	public float initLength;
	public Color[] indColors;
	
	private struct Indicator
	{
		public RectTransform trans;
		public float maxTime, actLength;
	};
	private Indicator[] indicators;
	
	public void StartIndicator(int number, float indTime)
	{
		if (number < indicators.Length)
		{
			indicators[number].trans.gameObject.SetActive(true);
			indicators[number].maxTime = indTime;
		}
	}

	public void UpdateIndicator(int number, float indTime)
	{
		if (number < indicators.Length)
		{
			if (indTime <= float.Epsilon)
			{
				indicators[number].trans.gameObject.SetActive(false);
			}
			else
			{
				// With initLength 200, maxTime 10 and 5 left, actLength is 100 and the width 110,
				// since 10 is added on top.
				indicators[number].actLength = initLength * (indTime / indicators[number].maxTime);
				indicators[number].trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, indicators[number].actLength + 10f);
			}
		}
	}

	public void SortIndicators()
	{
		List<Indicator> ls = indicators.ToList();
		List<Indicator> new_list = ls.OrderBy(s => s.actLength).ToList();
		// Ascending order with SetAsFirstSibling leaves the longest bar first and the shortest
		// last, so shorter bars draw over longer ones.
		foreach(Indicator i in new_list)
		{
			i.trans.SetAsFirstSibling();
		}
	}

	void Start () {
		indicators = new Indicator[indColors.Length];
		for (int i = 0; i < indColors.Length; i++)
		{
			var trans = transform.GetChild(i);
			trans.GetComponent<Image>().color = indColors[i];
			indicators[i].trans = (RectTransform)trans;
		}
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}
	
	void Update () {
		
	}
}
