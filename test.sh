#!/usr/bin/env bash
# Builds the page, serves it with ./run.sh, runs the tests against it over HTTP, then stops ./run.sh.
set -e
cd "$(dirname "$0")"
dotnet build src
mkdir -p run
./run.sh > run/run.log 2>&1 &
pid=$!
for i in $(seq 120); do
    curl -sf "http://127.0.0.1:8080/Inventory/DataXML/WeeklyStockDataXML.aspx?action=getCountDate&langId=2" > /dev/null && break
    sleep 1
done
set +e
dotnet test tests
status=$?
kill $pid
wait $pid
exit $status
