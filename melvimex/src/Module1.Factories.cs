/*
 * Builds the factory for a plugin type found in an assembly. Each factory gets the assembly and
 * the type's full name, and an effect factory also gets a priority read from the type.
 */
using System;
using System.Reflection;
using melvimex;


//******************************************************************************
//
// グローバル関数 : プラグインファクトリの生成
//
//******************************************************************************

public static unsafe partial class Module1
{
	// ファイルソースプラグインのファクトリ
	public static FileSourcePluginFactory CreateFileSourcePluginFactory(Assembly assembly, Type type)
	{
		return new FileSourcePluginFactory(assembly, type.FullName);
	}

	// エフェクトプラグインのファクトリ
	public static EffectPluginFactory CreateEffectPluginFactory(Assembly assembly, Type type)
	{
		// An effect without [EffectElementPriority] gets priority 0.
		double priority = 0.0;
		// GetCustomAttribute returns null when the type has no such attribute. If the type has
		// more than one, it throws.
		EffectElementPriorityAttribute attr = (EffectElementPriorityAttribute)Attribute.GetCustomAttribute(type, typeof(EffectElementPriorityAttribute));
		if (attr != null)
		{
			priority = attr.Priority;
		}
		return new EffectPluginFactory(assembly, type.FullName, priority);
	}

	// キャプチャプラグインのファクトリ
	public static CaptorPluginFactory CreateCaptorPluginFactory(Assembly assembly, Type type)
	{
		return new CaptorPluginFactory(assembly, type.FullName);
	}
}
