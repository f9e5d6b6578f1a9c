/*
 * Plain holder for one GameObject reference, with no behaviour.
 */
using UnityEngine;

public class ExampleRenderedFloaty
{ 
    public GameObject FloatyGameObject;
}
