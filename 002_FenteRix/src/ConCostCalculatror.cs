using System;
using System.Collections.Generic;
using FenteRix;

/// <summary>
/// Keeps converted and failed counts and costs per component type. Only types registered through
/// AddComponentType are tallied; conversions or failures for unknown types are silently ignored.
/// </summary>
public class ConCostCalculatror
{
    private Dictionary<string, Component> componentDictionary = new Dictionary<string, Component>();


    /// <summary>
    /// Adds a component type with initial counts and cost.
    /// </summary>
    /// <param name="compType">Component type identifier.</param>
    /// <param name="converted">Initial converted count.</param>
    /// <param name="failed">Initial failed count.</param>
    /// <param name="cost">Initial cost.</param>
    public void AddComponentType(string compType, int converted, int failed, double cost)
    {
        // Registering a type again replaces its counts and cost rather than adding to them.
        componentDictionary[compType] = new Component(compType, converted, failed, cost);
    }

    /// <summary>
    /// Adds a converted status for a specific component type.
    /// </summary>
    /// <param name="compType">Component type identifier.</param>
    /// <param name="cost">Cost of the converted operation to add.</param>
    public void AddConverted(string compType, double cost)
    {
        if (string.IsNullOrEmpty(compType)) return;

        if (componentDictionary.TryGetValue(compType, out Component comp))
        {
            comp.AddConverted(cost);
        }
    }

    /// <summary>
    /// Adds a failed status for a specific component type.
    /// </summary>
    /// <param name="compType">Component type identifier.</param>
    public void AddFailed(string compType)
    {
        if (string.IsNullOrEmpty(compType)) return;

        if (componentDictionary.TryGetValue(compType, out Component comp))
        {
            comp.AddFailed();
        }
    }

    /// <summary>
    /// Displays the details of a specific component type.
    /// </summary>
    /// <param name="compType">Component type identifier.</param>
    /// <returns>String containing the details of the component.</returns>
    public string DisplayComponent(string compType)
    {
        // Unlike the Add methods, this throws for an unknown type, and a null type throws from the
        // dictionary lookup.
        if (componentDictionary.TryGetValue(compType, out Component comp))
        {
            return comp.DisplayComponent();
        }
        else
        {
            throw new ArgumentException($"Component type '{compType}' not found in the dictionary.");
        }
    }

    /// <summary>
    /// Equipment and Nozzle costs are counted here and also in APCost, so summing EquipCost, PSCost
    /// and APCost counts them twice.
    /// </summary>
    public double EquipCost
    {
        get
        {
            double itemCost = 0;
            foreach (var kvp in componentDictionary)
            {
                var compType = kvp.Key;
                // Keys are compared case-sensitively, so "equipment" would not be counted.
                if (compType == "Equipment" || compType == "Nozzle")
                {
                    itemCost += kvp.Value.Cost;
                }
            }

            return itemCost;
        }
    }

    public double PSCost
    {
        get
        {
            double itemCost = 0;
            foreach (var kvp in componentDictionary)
            {
                var compType = kvp.Key;
                if (compType == "Structural")
                {
                    itemCost += kvp.Value.Cost;
                }
            }

            return itemCost;

        }
    }

    /// <summary>
    /// Covers Piping, Equipment, Nozzle and NoGroup; Structural is excluded.
    /// </summary>
    public double APCost
    {
        get
        {
            double itemCost = 0;
            foreach (var kvp in componentDictionary)
            {
                var compType = kvp.Key;
                if (compType == "Piping" || compType == "Equipment" || compType == "Nozzle" || compType == "NoGroup")
                {
                    itemCost += kvp.Value.Cost;
                }
            }

            return itemCost;

        }
    }
}
