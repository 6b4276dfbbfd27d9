// Stand-in for MyBox (MyBox.MyString): the string helper the project calls.
namespace MyBox
{
    public static class MyString
    {
        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);
        public static bool IsNotNullOrEmpty(this string str) => !string.IsNullOrEmpty(str);
    }
}
