/*
 * Extension methods that copy a sequence of validated view objects into a new list typed as the
 * matching plain view type, one entry per source item in source order. Each works by letting
 * List.Add accept the validated item as the target type. A null source throws as soon as the loop
 * starts to enumerate it.
 */
using AlviMex;
using System.Collections.Generic;

namespace BeldaZa.Helper
{
    public static class Extensions
    {
        public static List<ItemView> ToItemViewList(this IEnumerable<ValidatedItemView> v)
        {
            List<ItemView> temp = new List<ItemView>();
            foreach (var item in v)
                temp.Add(item);
            return temp;
        }
        public static List<CategoryView> ToCategoryViewList(this IEnumerable<ValidatedCategoryView> v)
        {
            List<CategoryView> temp = new List<CategoryView>();
            foreach (var item in v)
                temp.Add(item);
            return temp;
        }
        public static List<ClassView> ToClassViewList(this IEnumerable<ValidatedClassView> v)
        {
            List<ClassView> temp = new List<ClassView>();
            foreach (var item in v)
                temp.Add(item);
            return temp;
        }
        public static List<AccountView> ToAccountViewList(this IEnumerable<ValidatedAccountView> v)
        {
            List<AccountView> temp = new List<AccountView>();
            foreach (var item in v)
                temp.Add(item);
            return temp;
        }
    }
}
