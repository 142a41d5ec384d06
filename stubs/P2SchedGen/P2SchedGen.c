/*
 * Stand-in for the native P2SchedGen instance generator, which the project does not hold.
 * It is written from its one caller, Controller.GenerateIppsInstances: generateTests() reads
 * Settings.txt in the current folder (key=value lines) and writes NumberOfInstances random IPPS
 * instances ipps_<n>.txt into OutputDirectory, in the instance format that
 * OptimizationProblemHandler.LoadInstance reads. The build compiles it into libP2SchedGen.so.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MAX_SETTINGS 128
#define MAX_LINE 1024

static char keys[MAX_SETTINGS][MAX_LINE];
static char values[MAX_SETTINGS][MAX_LINE];
static int numberOfSettings;

/* A node of a product network: its activity, labels and successor nodes. */
typedef struct
{
    int activity, inLabel, outLabel, numberOfSuccessors;
    int *successors;
} Node;

typedef struct
{
    Node *nodes;
    int count, capacity;
} Product;

static const char *GetString(const char *key)
{
    for (int i = 0; i < numberOfSettings; i++)
    {
        if (strcmp(keys[i], key) == 0)
            return values[i];
    }
    return "";
}

static int GetInt(const char *key)
{
    return atoi(GetString(key));
}

static double GetDouble(const char *key)
{
    return atof(GetString(key));
}

static int LoadSettings(void)
{
    char line[MAX_LINE];
    FILE *file = fopen("Settings.txt", "r");
    if (!file)
        return 0;

    numberOfSettings = 0;
    while (fgets(line, sizeof(line), file) && numberOfSettings < MAX_SETTINGS)
    {
        char *separator = strchr(line, '=');
        if (!separator)
            continue;
        line[strcspn(line, "\r\n")] = '\0';
        *separator = '\0';
        strcpy(keys[numberOfSettings], line);
        strcpy(values[numberOfSettings], separator + 1);
        numberOfSettings++;
    }
    fclose(file);
    return 1;
}

static int GetRandom(int min, int max)
{
    return min + rand() % (max - min + 1);
}

/* Writes a random order of 0..n-1 into order. */
static void GetRandomOrder(int *order, int n)
{
    for (int i = 0; i < n; i++)
        order[i] = i;
    for (int i = n - 1; i > 0; i--)
    {
        int j = rand() % (i + 1);
        int swap = order[i];
        order[i] = order[j];
        order[j] = swap;
    }
}

static int AddNode(Product *product, int activity, int inLabel, int outLabel)
{
    if (product->count == product->capacity)
    {
        product->capacity = product->capacity ? 2 * product->capacity : 64;
        product->nodes = realloc(product->nodes, product->capacity * sizeof(Node));
    }
    Node node = { activity, inLabel, outLabel, 0, NULL };
    product->nodes[product->count] = node;
    return product->count++;
}

static void AddPrecedence(Product *product, int predecessor, int successor)
{
    Node *node = &product->nodes[predecessor];
    node->successors = realloc(node->successors, (node->numberOfSuccessors + 1) * sizeof(int));
    node->successors[node->numberOfSuccessors++] = successor;
}

static void WriteProduct(FILE *file, Product *product, int productId)
{
    fprintf(file, "%d %d\n", productId, product->count);
    for (int i = 0; i < product->count; i++)
    {
        Node *node = &product->nodes[i];
        fprintf(file, "%d %d 0 %d %d %d", i, node->activity, node->inLabel, node->outLabel, node->numberOfSuccessors);
        for (int j = 0; j < node->numberOfSuccessors; j++)
            fprintf(file, " %d 0", node->successors[j]);
        fprintf(file, " 0\n");
        free(node->successors);
    }
    product->count = 0;
}

static void GenerateOneInstance(FILE *file)
{
    int numberOfGroups = GetInt("NumberOfMachineGroups");
    int numberOfOperations = GetInt("NumberOfOperations");
    int numberOfPartTypes = GetInt("NumberOfPartTypes");
    int numberOfProducts = GetInt("NumberOfProducts");
    int routesMax = GetInt("RoutesPerPartMax");
    int operationsMax = GetInt("OperationsPerPartMax");
    int timeMin = GetInt("ProcessingTimeMin"), timeMax = GetInt("ProcessingTimeMax");
    int maxValue = GetInt("MaxValue");
    int uniformMachines = strcasecmp(GetString("MachineGroupType"), "QM") == 0;
    int unrelatedMachines = strcasecmp(GetString("MachineGroupType"), "RM") == 0;

    /* Machine groups: machines of group g are groupFirst[g] .. groupFirst[g+1]-1. */
    int *groupFirst = malloc((numberOfGroups + 1) * sizeof(int));
    groupFirst[0] = 0;
    for (int g = 0; g < numberOfGroups; g++)
        groupFirst[g + 1] = groupFirst[g] + GetRandom(GetInt("NumberOfMachinesPerGroupMin"), GetInt("NumberOfMachinesPerGroupMax"));
    int numberOfMachines = groupFirst[numberOfGroups];
    double *speeds = malloc(numberOfMachines * sizeof(double));
    for (int m = 0; m < numberOfMachines; m++)
        speeds[m] = 1.0 + (double)rand() / RAND_MAX;

    fprintf(file, "%d\n", numberOfMachines);
    for (int m = 0; m < numberOfMachines; m++)
        fprintf(file, m ? " 1" : "1");
    fprintf(file, "\n\n");

    /* Operations: one mode per machine of a random group; then the zero-time activity. */
    int *longestTimes = malloc(numberOfOperations * sizeof(int));
    fprintf(file, "%d\n", numberOfOperations + 1);
    for (int o = 0; o < numberOfOperations; o++)
    {
        int group = GetRandom(0, numberOfGroups - 1);
        int baseTime = GetRandom(timeMin, timeMax);
        fprintf(file, "%d %d", o, groupFirst[group + 1] - groupFirst[group]);
        longestTimes[o] = 0;
        for (int m = groupFirst[group]; m < groupFirst[group + 1]; m++)
        {
            int time = baseTime;
            if (uniformMachines)
                time = (int)fmax(timeMin, ceil(baseTime / speeds[m]));
            else if (unrelatedMachines)
                time = GetRandom(timeMin, timeMax);
            if (time > longestTimes[o])
                longestTimes[o] = time;
            fprintf(file, " %d 1 %d", m, time);
        }
        fprintf(file, " 0 %d %d 0\n", maxValue, maxValue);
    }
    int zeroActivity = numberOfOperations;
    fprintf(file, "%d 1 %d 0 0 0 %d %d 0\n\n", zeroActivity, numberOfMachines, maxValue, maxValue);

    /* Part types: routes of operation sequences, route r of part p at routeOperations[(p * routesMax + r) * operationsMax]. */
    int *numberOfRoutes = malloc(numberOfPartTypes * sizeof(int));
    int *routeLengths = malloc(numberOfPartTypes * routesMax * sizeof(int));
    int *routeOperations = malloc(numberOfPartTypes * routesMax * operationsMax * sizeof(int));
    for (int p = 0; p < numberOfPartTypes; p++)
    {
        numberOfRoutes[p] = GetRandom(GetInt("RoutesPerPartMin"), routesMax);
        for (int r = 0; r < numberOfRoutes[p]; r++)
        {
            int route = p * routesMax + r;
            routeLengths[route] = GetRandom(GetInt("OperationsPerPartMin"), operationsMax);
            for (int i = 0; i < routeLengths[route]; i++)
                routeOperations[route * operationsMax + i] = GetRandom(0, numberOfOperations - 1);
        }
    }

    /* Products: start -> per BOM a parallel split -> per part its routes -> join -> end. */
    int *productLengths = malloc(numberOfProducts * sizeof(int));
    int *partTypes = malloc(numberOfPartTypes * sizeof(int));
    int *parts = malloc(numberOfPartTypes * sizeof(int));
    Product product = { NULL, 0, 0 };
    fprintf(file, "%d\n", numberOfProducts);
    for (int p = 0; p < numberOfProducts; p++)
    {
        int numberOfProductParts = GetRandom(GetInt("PartTypesPerProductMin"), GetInt("PartTypesPerProductMax"));
        int numberOfBoms = GetRandom(GetInt("BOMsPerProductMin"), GetInt("BOMsPerProductMax"));
        GetRandomOrder(partTypes, numberOfPartTypes);
        int start = AddNode(&product, zeroActivity, 0, numberOfBoms > 1);
        int end = AddNode(&product, zeroActivity, numberOfBoms > 1, 0);
        productLengths[p] = 0;
        for (int b = 0; b < numberOfBoms; b++)
        {
            int numberOfParts = GetRandom(GetInt("PartsPerBOMMin"), GetInt("PartsPerBOMMax"));
            if (numberOfParts > numberOfProductParts)
                numberOfParts = numberOfProductParts;
            GetRandomOrder(parts, numberOfProductParts);
            int split = AddNode(&product, zeroActivity, 0, 0);
            int join = AddNode(&product, zeroActivity, 0, 0);
            AddPrecedence(&product, start, split);
            AddPrecedence(&product, join, end);
            for (int i = 0; i < numberOfParts; i++)
            {
                int part = partTypes[parts[i]];
                int open = AddNode(&product, zeroActivity, 0, numberOfRoutes[part] > 1);
                int close = AddNode(&product, zeroActivity, numberOfRoutes[part] > 1, 0);
                AddPrecedence(&product, split, open);
                AddPrecedence(&product, close, join);
                for (int r = 0; r < numberOfRoutes[part]; r++)
                {
                    int route = part * routesMax + r, previous = open, length = 0;
                    for (int j = 0; j < routeLengths[route]; j++)
                    {
                        int operation = routeOperations[route * operationsMax + j];
                        int node = AddNode(&product, operation, 0, 0);
                        AddPrecedence(&product, previous, node);
                        previous = node;
                        length += longestTimes[operation];
                    }
                    AddPrecedence(&product, previous, close);
                    if (length > productLengths[p])
                        productLengths[p] = length;
                }
            }
        }
        WriteProduct(file, &product, p);
    }
    fprintf(file, "\n");

    /* Orders: release times and due dates from the product's length, weights split 20/60/20. */
    int numberOfOrders = 0, *orderProducts = NULL;
    const char *cursor = GetString("NumberOfOrdersPerProduct");
    for (int p = 0; p < numberOfProducts; p++)
    {
        cursor += strcspn(cursor, "0123456789");
        int count = (int)strtol(cursor, (char **)&cursor, 10);
        orderProducts = realloc(orderProducts, (numberOfOrders + count + 1) * sizeof(int));
        while (count-- > 0)
            orderProducts[numberOfOrders++] = p;
    }
    int *randomOrder = malloc((numberOfOrders + 1) * sizeof(int));
    int *weights = malloc((numberOfOrders + 1) * sizeof(int));
    GetRandomOrder(randomOrder, numberOfOrders);
    for (int i = 0; i < numberOfOrders; i++)
    {
        if (i < (int)floor(numberOfOrders * 0.2))
            weights[randomOrder[i]] = GetInt("TardinessCostLow");
        else if (i < (int)ceil(numberOfOrders * 0.8))
            weights[randomOrder[i]] = GetInt("TardinessCostMiddle");
        else
            weights[randomOrder[i]] = GetInt("TardinessCostHigh");
    }
    fprintf(file, "%d\n", numberOfOrders);
    for (int i = 0; i < numberOfOrders; i++)
    {
        int length = productLengths[orderProducts[i]];
        int release = GetRandom(0, (int)round(GetDouble("ReleaseTimeFactor") * length));
        int duedate = release + (int)round(GetDouble("DuedateFactor") * length);
        fprintf(file, "%d %d %d %d %d\n", i, orderProducts[i], release, duedate, weights[i]);
    }

    free(weights);
    free(randomOrder);
    free(orderProducts);
    free(product.nodes);
    free(parts);
    free(partTypes);
    free(productLengths);
    free(routeOperations);
    free(routeLengths);
    free(numberOfRoutes);
    free(longestTimes);
    free(speeds);
    free(groupFirst);
}

void generateTests(void)
{
    if (!LoadSettings())
    {
        fprintf(stderr, "Missing file 'Settings.txt' !\n");
        return;
    }

    char path[2 * MAX_LINE];
    const char *directory = GetString("OutputDirectory");
    size_t length = strlen(directory);
    const char *separator = length && (directory[length - 1] == '/' || directory[length - 1] == '\\') ? "" : "/";
    int numberOfInstances = GetInt("NumberOfInstances");
    int size = snprintf(NULL, 0, "%d", numberOfInstances);
    srand((unsigned)time(NULL));

    for (int n = 1; n <= numberOfInstances; n++)
    {
        snprintf(path, sizeof(path), "%s%sipps_%0*d.txt", directory, separator, size, n);
        printf("Generating instance: ipps_%0*d\n", size, n);
        fflush(stdout);

        FILE *file = fopen(path, "w");
        if (!file)
        {
            fprintf(stderr, "Instance file '%s' cannot be created!\n", path);
            return;
        }
        GenerateOneInstance(file);
        fclose(file);
    }
}
