/*
 * Empty subclass of FormBase that adds no members or behavior.
 */
using UnityEngine;

public class FormInventory : FormBase {
}
