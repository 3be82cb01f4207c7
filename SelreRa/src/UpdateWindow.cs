/*
 * Declares a seven-argument function delegate whose last argument is passed by reference.
 */
using System.Windows.Forms;
using Newtonsoft.Json;

internal delegate TResult RefFunc<T1, T2, T3, T4, T5, T6, T7, TResult>(T1 p0, T2 p1, T3 p2,
    T4 p3, T5 p4, T6 p5, ref T7 p6);
