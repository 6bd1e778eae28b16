/*
 * Contract for placed objects that have a position, a scene GameObject, a prefab type and a
 * trigger mode, and that interact with a nearby participation; Building implements it.
 */
using App.Buildings;
using App.Utils;
using System;
using UnityEngine;

namespace App.Global
{
    public interface IPositioned
    {
        float X { get; set; }
        float Y { get; set; }
        GameObject GameObject { get; set; }
        string Type { get; set; }
        TriggerType TriggerType { get; set; }

        bool IsNearby(float x, float y);

        string GetAssociatePrefab();

        void Interact(Participation participation);

        void CheckAndInteract(Participation participation);

        bool HasTrigged { get; set; }
        int CountInteraction { get; set; }
    }
}
