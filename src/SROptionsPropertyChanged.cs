/*
 * Delegate signature that passes a sender and the name of a property.
 */
using UnityEngine;


public delegate void SROptionsPropertyChanged(object sender, string propertyName);
