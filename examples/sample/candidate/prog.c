#include <stdio.h>
/* 计算1到10的和 */
int main()
{
    int i, sum = 0;
/**********found**********/
    for ( i = 1 ; i <= 10 ; i ++ )
/**********end**********/
        sum += i;
/**********found**********/
    printf( "sum=%d\n" , sum ); // 输出
/**********end**********/
    return 0;
}
