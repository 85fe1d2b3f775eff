/*
 * Logs a colored rich-text console message on Awake. StoreHolder can remove this component and add
 * the type named by its moneyCountScript field.
 */
using System;
using UnityEngine;

public class StoreMoneyCountLabel : MonoBehaviour
{
	private void Awake ()
	{
		Debug.Log("<color=red>Implement <b>Store Money Count Label</b> behaviour </color> and attach it to <b>StoreHolder</b> script");
	}

	private void OnEnable ()
	{
	}
	
	private void OnDisable ()
	{
	}
	
	private void User_MoneyCountChanged (object sender, EventArgs e)
	{
	}
	
	private void User_PurchaseSuccessfulCompleted(object sender, EventArgs e)
	{
	}
}
