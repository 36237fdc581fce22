public delegate bool EnumCallBack(int hwnd, int lParam);
