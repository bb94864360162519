/*
 * Empty subclass of FormInventory that adds no members of its own.
 */
using UnityEngine;

public class FormInventoryPlayer : FormInventory {
}
