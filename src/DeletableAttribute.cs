/*
 * A marker attribute that can only be applied to fields and carries no data.
 */
using System;

namespace TorleLix.Common;

[AttributeUsage(AttributeTargets.Field)]
public class DeletableAttribute : Attribute;
