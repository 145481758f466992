/*
 * Sorts a list in place by a property named at run time, read through reflection, in ascending or
 * descending order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace Peach.Core.Controllers;
public static class ListSortExtensions
{
    public static List<T> SortList<T>(this List<T> dataSource, string fieldName, bool asc)
    {
        // Spaces are stripped, so "First Name" looks up the property FirstName.
        fieldName = fieldName.Replace(" ", "");
        if (dataSource.Count == 0)
        {
            return dataSource;
        }
        //查看集合存储的数据类型
        System.Type type = dataSource.FirstOrDefault().GetType();
        //查看指定列是否属性，结果赋值给propinfo


        PropertyInfo propInfo = type.GetProperty(fieldName);

        //定义集合的排序规则：
        Comparison<T> comparison = (a, b) =>
        {
            // For descending order the operands are swapped: with a=1 and b=2, x becomes 2 and y
            // becomes 1, so a goes after b.
            var x = asc ? propInfo.GetValue(a, null) : propInfo.GetValue(b, null);

            var y = asc ? propInfo.GetValue(b, null) : propInfo.GetValue(a, null);

            // A null sorts before any value; other values that are not IComparable compare as
            // equal to anything.
            if (x == null)
            {
                return y == null ? 0 : -1;
            }
            if (!(x is IComparable))
            {
                return 0;
            }
            return ((IComparable)x).CompareTo(y);
        };
        //sort方法进行排序，其实就是给定他规则，让他自己排自己的
        dataSource.Sort(comparison);
        // The caller's list is reordered and returned as the same instance.
        return dataSource;
    }
}
