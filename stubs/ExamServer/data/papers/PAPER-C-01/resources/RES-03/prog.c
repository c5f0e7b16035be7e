#include <stdio.h>
/* 计算1到10的和并输出 */
int main()
{
    int i, sum = 0;
/**********found**********/
    for (i = 1; i < 10; i++)
/**********end**********/
        sum += i;
/**********found**********/
    printf("sum=%d\n", i);
/**********end**********/
    return 0;
}
