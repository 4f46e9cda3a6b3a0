/*
 * GameObject extensions that return a component, adding it only when absent, or always adding it.
 * The UI variants also call BaseEventCreater.Create on the result. SetActiveEx changes active
 * state only when needed and reports whether it did.
 */
using System;
using UnityEngine;

public static class UIExtension
{
    /// <summary>
    /// 如果原来不存在组件，直接添加
    /// </summary>
    /// <typeparam name="T">目标组件类型</typeparam>
    /// <param name="obj">游戏对象</param>
    /// <returns>目标组件</returns>
    public static T AddMissingComponent<T>(this GameObject obj) where T : UnityEngine.Component
    {
        // Repeated calls return the same component instead of stacking new ones.
        T t = obj.GetComponent<T>();
        if (t == null)
        {
            t = obj.AddComponent<T>();
        }
        return t;
    }

    /// <summary>
    /// 如果原来不存在组件，直接添加
    /// </summary>
    /// <param name="obj">游戏对象</param>
    /// <param name="componentType">目标组件类型</param>
    /// <returns>目标组件</returns>
    public static Component AddMissingComponent(this GameObject obj, Type componentType)
    {
        // Same get-or-add as the generic form, with the type chosen at run time.
        Component t = obj.GetComponent(componentType);
        if (t == null)
        {
            t = obj.AddComponent(componentType);
        }
        return t;
    }

    /// <summary>
    /// 如果原来不存在组件，直接添加，并且创建触发。
    /// </summary>
    /// <typeparam name="T">目标组件类型</typeparam>
    /// <param name="obj">游戏对象</param>
    /// <returns>目标组件</returns>
    public static T AddMissingUIComponent<T>(this GameObject obj) where T : UnityEngine.Component
    {
        T t = obj.GetComponent<T>();
        if (t == null)
        {
            t = obj.AddComponent<T>();
        }
        // Create runs even when the component already existed, not only for a new one.
        BaseEventCreater.Create(t);
        return t;
    }

    /// <summary>
    /// 如果原来不存在组件，直接添加，并且创建触发。
    /// </summary>
    /// <param name="obj">游戏对象</param>
    /// <param name="componentType">目标组件类型</param>
    /// <returns>目标组件</returns>
    public static Component AddMissingUIComponent(this GameObject obj, Type componentType)
    {
        Component t = obj.GetComponent(componentType);
        if (t == null)
        {
            t = obj.AddComponent(componentType);
        }
        // As above, Create runs whether the component was found or just added.
        BaseEventCreater.Create(t);
        return t;
    }

    /// <summary>
    /// 直接添加组件，并且创建触发。
    /// </summary>
    /// <typeparam name="T">目标组件类型</typeparam>
    /// <param name="obj">游戏对象</param>
    /// <returns>目标组件</returns>
    public static T AddUIComponent<T>(this GameObject obj) where T : UnityEngine.Component
    {
        // No existing-component check, so each call tries to add another one.
        T t = obj.AddComponent<T>();
        BaseEventCreater.Create(t);
        return t;
    }

    /// <summary>
    /// 直接添加组件，并且创建触发。
    /// </summary>
    /// <param name="obj">游戏对象</param>
    /// <param name="componentType">目标组件类型</param>
    /// <returns>目标组件</returns>
    public static Component AddUIComponent(this GameObject obj, Type componentType)
    {
        // Runtime-type form of AddUIComponent: always adds, then creates the trigger.
        Component t = obj.AddComponent(componentType);
        BaseEventCreater.Create(t);
        return t;
    }

    public static bool SetActiveEx(this GameObject obj, bool isActive)
    {
        // Compares activeSelf, so an object that is active itself but under an inactive parent
        // counts as already active; returns true only when SetActive was called.
        if (obj.activeSelf == isActive)
        {
            return false;
        }
        obj.SetActive(isActive);
        return true;
    }
}
